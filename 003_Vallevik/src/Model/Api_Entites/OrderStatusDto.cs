/*
 * Order status data: ids, display texts and colors, a tooltip, and the OrderCommand list in
 * ButtonVisibility. That list is null until assigned.
 */
using System.Collections.Generic;

namespace Vallevik.Model.Api_Entites
{
    public class OrderStatusDto
    {
        public int statusId;
        public int subStatusId;
        public string statusText;
        public string statusColor;
        public string typeText;
        public string typeColor;
        public string tooltip;

        /// <summary>
        /// 按钮显示
        /// </summary>
        public IList<OrderCommand> ButtonVisibility { get; set; }

    }
}
