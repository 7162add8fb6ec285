/*
 * Holds the minimum and maximum quote for a photo type on top of the CreateOrderRequire base. Each
 * setter stores its value and calls RaisePropertyChanged with the property's name on every
 * assignment, whether or not the value changed.
 */
namespace Vallevik.Model
{
    public class PhotoType : CreateOrderRequire
    {
        /// <summary>
        /// 工作室报价区间，最低报价
        /// </summary>
        private double minPrice;

        /// <summary>
        /// 工作室报价区间，最高报价
        /// </summary>
        private double maxPrice;

        /// <summary>
        /// 工作室报价区间，最低报价
        /// </summary>
        public double MinPrice
        {
            get
            {
                return this.minPrice;
            }
            set
            {
                // Nothing keeps MinPrice at or below MaxPrice; each is stored as given.
                this.minPrice = value;
                this.RaisePropertyChanged("MinPrice");
            }
        }

        /// <summary>
        /// 工作室报价区间，最高报价
        /// </summary>
        public double MaxPrice
        {
            get
            {
                return this.maxPrice;
            }
            set
            {
                this.maxPrice = value;
                this.RaisePropertyChanged("MaxPrice");
            }
        }
    }
}
