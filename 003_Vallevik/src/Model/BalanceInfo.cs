/*
 * Holds an account's balance figures for binding: total balance, withdrawable balance, and this
 * month's income and expenditure, all as double values. Each setter stores its value and then
 * calls RaisePropertyChanged with the matching property name, so bound views refresh. The call
 * runs on every assignment, even when the new value equals the old one.
 */
namespace Vallevik.Model
{
    public class BalanceInfo : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// 余额
        /// </summary>
        private double balance;

        /// <summary>
        /// 余额
        /// </summary>
        public double Balance
        {
            get
            {
                return this.balance;
            }
            set
            {
                this.balance = value;
                // The name string must match the property exactly; a misspelt name leaves bindings
                // to Balance stale and raises no error.
                this.RaisePropertyChanged("Balance");
            }
        }

        /// <summary>
        /// 可提现余额
        /// </summary>
        private double availableBalance;

        /// <summary>
        /// 可提现余额
        /// </summary>
        public double AvailableBalance
        {
            get
            {
                return this.availableBalance;
            }
            set
            {
                // Nothing here ties AvailableBalance to Balance: each is set on its own, and
                // neither is checked against the other.
                this.availableBalance = value;
                this.RaisePropertyChanged("AvailableBalance");
            }
        }

        /// <summary>
        /// 本月收入
        /// </summary>
        private double thisMonthIncome;

        /// <summary>
        /// 本月收入
        /// </summary>
        public double ThisMonthIncome
        {
            get
            {
                return this.thisMonthIncome;
            }
            set
            {
                this.thisMonthIncome = value;
                this.RaisePropertyChanged("ThisMonthIncome");
            }
        }

        /// <summary>
        /// 本月支出
        /// </summary>
        private double thisMonthExpend;

        /// <summary>
        /// 本月支出
        /// </summary>
        public double ThisMonthExpend
        {
            get
            {
                return this.thisMonthExpend;
            }
            set
            {
                this.thisMonthExpend = value;
                this.RaisePropertyChanged("ThisMonthExpend");
            }
        }
    }
}
