namespace Cloud.Aliyun
{
    /// <summary>
    /// 阿里云参数
    /// </summary>
    public class AliyunParam : CloudParamBase
    {
        /// <summary>
        ///阿里云空间连接地址
        /// </summary>
        public string EndPoint { get; set; }

        /// <summary>
        /// 阿里云App Key
        /// </summary>
        public string AccessKeyId { get; set; }

        /// <summary>
        /// 阿里云 App Secret
        /// </summary>
        public string AccessKeySecret { get; set; }
    }
}
