/*
 * Two list wrappers. OrderResponse carries orders with a nullable total count, and
 * OrderListContainer pairs an order list with a footer message.
 */
using System.Collections.Generic;

namespace Vallevik.Model
{
    public class OrderResponse
    {
        /// <summary>
        /// 总数
        /// </summary>
        public int? TotalCount
        {
            get;
            set;
        }

        /// <summary>
        /// 数据
        /// </summary>
        public IList<Order> Items
        {
            get;
            set;
        }
    }

    public class OrderListContainer
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public OrderListContainer()
        {
            // Because Items starts as an empty list, it is never null unless someone assigns null.
            this.Items = new List<Order>();
        }
        /// <summary>
        /// 列表底部的提示
        /// </summary>
        public string FooterMessage
        {
            get;
            set;
        }

        /// <summary>
        /// 订单列表
        /// </summary>
        public IList<Order> Items
        {
            get;
            set;
        }
    }
}
