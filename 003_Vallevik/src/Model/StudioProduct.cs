using System.Collections.Generic;

using GalaSoft.MvvmLight;
using Vallevik.Model.Api_Entites;

namespace Vallevik.Model
{
    /// <summary>
    /// A studio's offering for one photo type, with the platform price range and its own price.
    /// </summary>
    public class StudioProduct : ViewModelBase
    {
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 照片类型名称
        /// </summary>
        public string PhotoTypeName { get; set; }

        /// <summary>
        /// 工作室Id，客户端没有使用（Saas使用) 
        /// </summary>
        public long StudioId { get; set; }

        /// <summary>
        /// 照片类型Id
        /// </summary>
        public long PhotoTypeId { get; set; }

        /// <summary>
        /// 价格最小值
        /// </summary>
        public decimal? MinimumPrice { get; set; }

        /// <summary>
        /// 价格最大值
        /// </summary>
        public decimal? MaximumPrice { get; set; }

        /// <summary>
        /// 自己的报价
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 当前处理状态
        /// </summary>
        public string LastMessage { get; set; }

        /// <summary>
        /// 能力，描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 示例照片链接
        /// </summary>
        public string ExamplePhotoUrl { get; set; }

        /// <summary>
        /// 刷新次数
        /// </summary>
        private int refreshCount;
        /// <summary>
        /// 刷新次数
        /// </summary>
        public int RefreshCount
        {
            get
            {
                return this.refreshCount;
            }
            set
            {
                this.refreshCount = value;
                this.RaisePropertyChanged("RefreshCount");
            }
        }

        /// <summary>
        /// 是否可以试修
        /// </summary>
        public bool CanTry { get; set; }

        /// <summary>
        /// 示例信息
        /// </summary>
        public List<StudioProductPhoto> Examples { get; set; }
    }
}
