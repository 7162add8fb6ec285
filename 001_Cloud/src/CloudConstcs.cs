/*
 * Provider codes that CloudFactory.Create matches after lowercasing its input, plus display names
 * that some providers assign to CloudName.
 */
using System;

namespace Cloud
{
    public class CloudConstcs
    {
        public const String QINIU_CODE = "qiniu";
        public const String QINIU_NAME = "七牛云";
        public const String TX4_CODE = "txyun4.0";
        public const String TX4_NAME = "腾讯云4.0";
        public const String TX_CODE = "txyun";
        public const String TX_NAME = "腾讯云";
        public const String ALI_CODE = "aliyun";
        public const String ALI_NAME = "阿里云";
    }
}
