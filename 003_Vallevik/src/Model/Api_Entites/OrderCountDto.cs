namespace Vallevik.Model.Api_Entites
{
    /*
     * 订单数量统计统计
     */
    public class OrderCountDto
    {
        /// <summary>
        /// 全部数量：枚：OrderCountType.OrderAll
        /// </summary>
        public int AllCount { get; set; }

        /// <summary>
        /// 待确认订单数量: 枚：OrderCountType.Unconfirmed
        /// </summary>
        public int Count0 { get; set; }
        /// <summary>
        /// 进行中订单数量：枚：OrderCountType.Doing
        /// </summary>
        public int Count1 { get; set; }
        /// <summary>
        /// 待上传：枚：OrderCountType.ToBeUploaded
        /// </summary>
        public int Count2 { get; set; }
        /// <summary>
        /// 待付款：枚：OrderCountType.ToBeRefund
        /// </summary>
        public int Count3 { get; set; }
        /// <summary>
        /// 待分配：枚OrderCountType.ToBeDistributed
        /// </summary>
        public int Count4 { get; set; }
        /// <summary>
        /// 进行中：枚OrderCountType.InProgress
        /// </summary>
        public int Count5 { get; set; }
        /// <summary>
        /// 已完成：枚OrderCountType.Completed
        /// </summary>
        public int Count6 { get; set; }
        /// <summary>
        /// 投诉中：枚OrderCountType.Complaining
        /// </summary>
        public int Count7 { get; set; }
        /// <summary>
        /// 已关闭：枚OrderCountType.Closed
        /// </summary>
        public int Count8 { get; set; }
        /// <summary>
        /// 待打回 ：枚 OrderCountType.AToBeReturned
        /// </summary>
        public int Count9 { get; set; }
    }
}
