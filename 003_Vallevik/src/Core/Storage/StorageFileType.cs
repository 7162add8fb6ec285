namespace Vallevik.Core.Storage
{
    /// <summary>
    /// 上传文件类型
    /// </summary>
    public enum StorageFileType
    {
        /// <summary>
        /// 订单图片
        /// </summary>
        Order,

        /// <summary>
        /// 身份证
        /// </summary>
        IdCard,

        /// <summary>
        /// 上传产品
        /// </summary>
        Product,

        /// <summary>
        /// 上传logo
        /// </summary>
        Logo,

        /// <summary>
        /// Null is an enum member, not a null reference, and stands for no upload type.
        /// </summary>
        Null

    }
}
