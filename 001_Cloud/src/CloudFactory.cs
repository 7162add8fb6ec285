/*
 * Chooses the provider implementation in one of three ways: by service-name code, by the runtime
 * type of a parameter object, or, for Qiniu only, by a code together with a ready upload token and
 * domain. Each method returns null when nothing matches. The loadEnum argument is passed through
 * unchanged, so the caller decides whether upload support, download support or both are set up.
 */
using System;

namespace Cloud
{
    public class CloudFactory
    {
        public static CloudBase Create(CloudInfo ci, Enums.LoadEnum loadEnum)
        {
            CloudBase c = null;
            // The name is lowercased before matching, so "QiNiu" selects Qiniu. An unknown name
            // falls to default and returns null, and a null CloudServiceName throws.
            switch (ci.CloudServiceName.ToLower())
            {
                case CloudConstcs.QINIU_CODE:
                    c = new Qiniu7._0.QiNiuCloud7(ci, loadEnum);
                    break;
                case CloudConstcs.TX_CODE:
                    c = new Txyun.TxCloud(ci, loadEnum);
                    break;
                case CloudConstcs.TX4_CODE:
                    c = new Txyun4._0.TxCloud4(ci, loadEnum);
                    break;
                case CloudConstcs.ALI_CODE:
                    c = new Cloud.Aliyun.AliyunCloud(ci, loadEnum);
                    break;
                default:
                    break;
            }
            return c;
        }


        public static CloudBase CreateCloud(CloudParamBase param, Enums.LoadEnum loadEnum)
        {
            CloudBase c = null;
            // The type tests run in order. The older Txyun provider has no branch here, and
            // Txyun.TxParam is a different type from Txyun4._0.TxParam, so passing it yields null.
            if (param is Qiniu7._0.QiNiuParam7)
            {
                c = new Cloud.Qiniu7._0.QiNiuCloud7(param, loadEnum);
            }
            else if (param is Txyun4._0.TxParam)
            {
                c = new Txyun4._0.TxCloud4(param, loadEnum);
            }
            else if (param is Aliyun.AliyunParam)
            {

                c = new Cloud.Aliyun.AliyunCloud(param, loadEnum);
            }
            return c;
        }
        public static CloudBase CreateCloud(string cloudName, string uploadToken, string domainName, Enums.LoadEnum loadEnum)
        {
            CloudBase c = null;
            // An exact, case-sensitive comparison, unlike the lowercased match in Create.
            if (cloudName == CloudConstcs.QINIU_CODE)
            {
                c = new Cloud.Qiniu7._0.QiNiuCloud7(uploadToken, domainName, loadEnum);
            }

            return c;
        }
    }
}
