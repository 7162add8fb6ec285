/*
 * Carries a time-requirement option for order creation: a price label, a price and a number of
 * hours, all as plain auto-properties on top of the CreateOrderRequire base.
 */
namespace Vallevik.Model
{
    public class TimeRequire : CreateOrderRequire
    {
        /// <summary>
        /// 标签文本
        /// </summary>
        public string PriceLabel
        {
            get;
            set;
        }

        /// <summary>
        /// 价格
        /// </summary>
        public double Price
        {
            get;
            set;
        }

        /// <summary>
        /// 使用时间小时
        /// </summary>
        public int UseHours
        {
            get;
            set;
        }
    }
}
