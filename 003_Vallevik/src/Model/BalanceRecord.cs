/*
 * Holds the backend's result of a balance-record query: a count and a list of rows. Each row is a
 * money movement with its flow number, display texts, the order and counterpart it concerns, a
 * direction flag and an amount.
 */
using System.Collections.Generic;

namespace Vallevik.Model
{
    /// <summary>
    /// One page of account movements, recharges or withdrawals.
    /// </summary>
    public class BalanceRecord
    {
        public int TotalCount { get; set; }

        public IList<BalanceRecordInfo> Items { get; set; }
    }

    public class BalanceRecordInfo
    {
        public string FlowNumber { get; set; }

        public string BusinessTypeText { get; set; }

        public string CreationTimeString { get; set; }

        public string OrderNumber { get; set; }

        public string OrderName { get; set; }

        public string OrderStatus { get; set; }

        public string TargetCustomerNumber { get; set; }

        public string TargetCustomerName { get; set; }

        /// <summary>
        /// 1 = income, else expense.
        /// </summary>
        public int TypeId { get; set; }

        public string TransactionType { get; set; }

        public double Amount { get; set; }
    }
}
