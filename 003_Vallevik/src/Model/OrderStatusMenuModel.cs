/*
 * Describes one order-status menu entry: a title, an icon path, an optional order type id and a
 * count. Only Count announces changes, so it can be updated after the entry is bound. Name,
 * IconUrl and TypeId are plain auto-properties, and a null TypeId means no type id is set.
 */
namespace Vallevik.Model
{
    public class OrderStatusMenuModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// 菜单标题
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// 图标路径
        /// </summary>
        public string IconUrl
        {
            get;
            set;
        }

        /// <summary>
        /// 数量
        /// </summary>
        private int count;

        /// <summary>
        /// 数量
        /// </summary>
        public int Count
        {
            get
            {
                return this.count;
            }
            set
            {
                this.count = value;
                this.RaisePropertyChanged("Count");
            }
        }

        /// <summary>
        /// 订单类型Id
        /// </summary>
        public int? TypeId
        {
            get;
            set;
        }
    }
}
