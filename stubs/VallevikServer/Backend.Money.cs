// Stand-in for the Vallevik backend's billing: recharges, order payments and deposits make bills
// that stay unpaid, since no payment service stands behind it; only MarkPaid, which a test calls
// itself, settles one. Withdrawals need an SMS code and the available balance.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallevikServer
{
    public class Bill
    {
        public User User;
        public string FlowNumber = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N").Substring(0, 6);
        /// <summary>recharge, withdraw, deposit, order, or movement (a change of the balance).</summary>
        public string Kind;
        /// <summary>Enums.BalanceRecordBusinessType: 1 充值, 2 订单付费, 3 退款, 4 提现, 5 订单收入, 6 罚款.</summary>
        public int BusinessType;
        public string BusinessText;
        /// <summary>1 income, 2 expense.</summary>
        public int TypeId;
        public double Amount;
        public DateTime Time = DateTime.Now;
        public bool Paid;
        public OrderRecord Order;
        public int DepositTypeId;
    }

    public partial class BackendServer
    {
        private readonly List<Bill> bills = new List<Bill>();

        static string QrCodeOf(Bill bill) => "vallevik-pay://bill/" + bill.FlowNumber;

        Bill NewBill(User user, string kind, int businessType, string text, int typeId, double amount, bool paid)
        {
            var bill = new Bill { User = user, Kind = kind, BusinessType = businessType, BusinessText = text, TypeId = typeId, Amount = Math.Round(amount, 2), Paid = paid };
            bills.Add(bill);
            return bill;
        }

        /// <summary>The payment service's notice that a bill was paid: only a test's own call makes one.</summary>
        public void MarkPaid(string flowNumber)
        {
            lock (sync)
            {
                var bill = bills.First(b => b.FlowNumber == flowNumber && !b.Paid);
                bill.Paid = true;
                if (bill.Kind == "recharge")
                {
                    bill.User.Balance += bill.Amount;
                    NewBill(bill.User, "movement", 1, "充值", 1, bill.Amount, true);
                }
                else if (bill.Kind == "deposit")
                {
                    bill.User.DepositStatus = 2;
                    bill.User.Deposit = bill.Amount;
                }
                else if (bill.Kind == "order")
                {
                    bill.Order.PaymentStatus = 1;
                    NewBill(bill.User, "movement", 2, "订单付费", 2, bill.Amount, true).Order = bill.Order;
                }
            }
        }

        /// <summary>Bills of one kind of the caller, newest first, in the dates given, paged.</summary>
        object Records(Call c, string kind)
        {
            var begin = c["BeginDateTime"]?.Type == Newtonsoft.Json.Linq.JTokenType.Date ? (DateTime?)c["BeginDateTime"] : null;
            var end = c["EndDateTime"]?.Type == Newtonsoft.Json.Linq.JTokenType.Date ? (DateTime?)c["EndDateTime"] : null;
            var found = bills.Where(b => b.User == c.User && b.Kind == kind
                && (begin == null || b.Time >= begin.Value.Date) && (end == null || b.Time < end.Value.Date.AddDays(1)))
                .OrderByDescending(b => b.Time).ToList();
            int take = Math.Min(c.Int("MaxResultCount") > 0 ? c.Int("MaxResultCount") : 10, 10000);
            return new
            {
                totalCount = found.Count,
                items = found.Skip(c.Int("SkipCount")).Take(take).Select(b => new
                {
                    flowNumber = b.FlowNumber,
                    businessTypeText = b.BusinessText,
                    creationTimeString = b.Time.ToString("yyyy-MM-dd HH:mm:ss"),
                    orderNumber = b.Order?.Number,
                    orderName = b.Order?.Name,
                    orderStatus = b.Kind == "movement" ? null : b.Paid ? "已完成" : b.Kind == "withdraw" ? "处理中" : "待支付",
                    targetCustomerNumber = b.Order == null ? null : (b.User == b.Order.Studio ? b.Order.Photographer : b.Order.Studio)?.Code.ToString(),
                    targetCustomerName = b.Order == null ? null : (b.User == b.Order.Studio ? b.Order.Photographer : b.Order.Studio)?.Name,
                    typeId = b.TypeId,
                    transactionType = "账户余额",
                    amount = b.Amount
                }).ToList()
            };
        }

        /// <summary>A bill's payment page: what is owed, and that it waits for the payment service.</summary>
        string PayPage(string flowNumber)
        {
            lock (sync)
            {
                var bill = bills.FirstOrDefault(b => b.FlowNumber == flowNumber);
                return bill == null ? "<html><body>账单不存在</body></html>"
                    : string.Format("<html><head><meta charset=\"utf-8\"></head><body><h3>{0}</h3><p>账单号：{1}</p><p>金额：{2}元</p><p>状态：{3}</p><p>{4}</p></body></html>",
                        bill.BusinessText, bill.FlowNumber, bill.Amount, bill.Paid ? "已支付" : "待支付", QrCodeOf(bill));
            }
        }

        void RegisterMoney()
        {
            On("photographer/GetBillList", c => Records(c, "movement"));
            On("studio/GetBillList", c => Records(c, "movement"));
            On("photographer/GetRechargeList", c => Records(c, "recharge"));
            On("studio/GetWithdrawList", c => Records(c, "withdraw"));
            On("photographer/Recharge", c =>
            {
                if (c.Dbl("Amount") <= 0) { throw new ApiException("请输入充值金额"); }
                var bill = NewBill(As(c, 1), "recharge", 1, "充值", 1, c.Dbl("Amount"), false);
                return new { flowNumber = bill.FlowNumber, qrCode = QrCodeOf(bill) };
            });
            On("studio/SendWithdrawalSms", c => SendSms("withdraw", As(c, 2).Phone));
            On("studio/Withdrawal", c =>
            {
                var studio = As(c, 2);
                CheckSms("withdraw", studio.Phone, c.Str("Sms"));
                double amount = c.Dbl("Amount");
                if (amount <= 0) { throw new ApiException("请输入提现金额"); }
                if (amount > studio.Balance) { throw new ApiException("可用余额不足"); }
                studio.Balance -= amount;
                smsCodes.Remove("withdraw:" + studio.Phone);
                NewBill(studio, "withdraw", 4, "提现", 2, amount, false);
                NewBill(studio, "movement", 4, "提现", 2, amount, true);
                return true;
            });
            On("studio/GetDepositType", c => Data["depositTypes"]);
            On("studio/PayDeposit", c =>
            {
                var type = Data["depositTypes"].FirstOrDefault(t => (int)t["id"] == c.Int("TypeId"));
                if (type == null) { throw new ApiException("保证金类型不存在"); }
                var bill = NewBill(As(c, 2), "deposit", 2, "保证金", 2, (double)type["amount"], false);
                bill.DepositTypeId = c.Int("TypeId");
                return new { flowNumber = bill.FlowNumber, id = bill.DepositTypeId, amount = bill.Amount };
            });
            On("studio/SendRefundDepositSms", c => SendSms("deposit", As(c, 2).Phone));
            On("studio/RefundDeposit", c =>
            {
                var studio = As(c, 2);
                CheckSms("deposit", studio.Phone, c.Str("Sms"));
                if (studio.DepositStatus != 2) { throw new ApiException("未缴纳保证金"); }
                if (orders.Any(o => o.Studio == studio && o.Unfinished)) { throw new ApiException("有未完成的订单，不能退保证金"); }
                NewBill(studio, "deposit", 3, "退保证金", 1, studio.Deposit, false);
                studio.DepositStatus = 1;
                studio.Deposit = 0;
                return null;
            });
        }
    }
}
