namespace Vallevik.Model.Api_Entites
{
    /// <summary>
    /// Links an uploaded cloud key to a new photo record.
    /// </summary>
    public class CreatePhoto
    {
        /// <summary>
        /// 在服务器上保存的KEY
        /// </summary>
        public string key;
        /// <summary>
        /// 文件大小
        /// </summary>
        public long size;
        /// <summary>
        /// The MIME type of the uploaded file.
        /// </summary>
        public string contentType;
        public long linkPhotoId;

        /// <summary>
        /// 文件名称
        /// </summary>
        public string Name { get; set; }

    }
}
