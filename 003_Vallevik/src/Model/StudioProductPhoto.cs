using Vallevik.Model.Api_Entites;

namespace Vallevik.Model
{
    /// <summary>
    /// 工作室能力照片
    /// </summary>
    public class StudioProductPhoto
    {
        /// <summary>
        /// 工作室Id
        /// </summary>
        public long StudioId { get; set; }

        /// <summary>
        /// 反片Id，示例照片用反片原始照片，当作照片的类型id
        /// </summary>
        public long PhotoType { get; set; }

        /// <summary>
        /// 中性原图Id
        /// </summary>
        public long OriginalPhotoId { get; set; }

        /// <summary>
        /// 反片图Id
        /// </summary>
        public long ModifyPhotoId { get; set; }

        /// <summary>
        /// 专辑中的照片顺序
        /// </summary>
        public int OrderIndex { get; set; }

        /// <summary>
        /// 照片路径
        /// </summary>
        public string PhotoUrl { get; set; }

        /// <summary>
        /// 反片原始照片链接（显示用）
        /// </summary>
        public string OriginalPhotoUrl
        {
            get;
            set;
        }

        /// <summary>
        /// 反片照片链接
        /// </summary>
        public string ModifyPhotoUrl
        {
            get;
            set;
        }

    }
}
