/*
 * Checks the entered amount, then on a worker task either asks the photographer service for a
 * recharge bill and shows its QR code, or submits a withdrawal with the SMS code to the studio
 * service, reporting the outcome through Message. IsExecuting stops a second confirm while a
 * request runs and is cleared at the end of the task's work. Load clears the amount, message and
 * any earlier QR code. After either request the global balance is refreshed, and an accepted
 * withdrawal also reloads the funds page.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Vallevik.Model;
using Vallevik.Services;
using static Vallevik.Model.Enums;

namespace Vallevik.ViewModel
{
    /// <summary>
    /// RechargePage: 充值 (a 影楼 tops up its balance through a bill paid by QR code) or 提现 (a 工作室
    /// withdraws within its balance with the SMS code it was sent). OperationType and SmsCode are
    /// set before "openRechargePage".
    /// </summary>
    public class RechargeViewModel : BaseViewModel
    {
        private BlanceOperationType operationType;
        private string amount;
        private string message;
        private string qrCode;
        private bool isExecuting;

        public RechargeViewModel()
        {
            ConfirmCommand = new RelayCommand(Confirm);
        }

        public ICommand ConfirmCommand { get; set; }

        public BlanceOperationType OperationType
        {
            get { return operationType; }
            set { Set(ref operationType, value); }
        }

        public string SmsCode { get; set; }

        public string Amount
        {
            get { return amount; }
            set { Set(ref amount, value); }
        }

        public string Message
        {
            get { return message; }
            set { Set(ref message, value); }
        }

        /// <summary>
        /// The text of the recharge bill's QR code, once the bill is made.
        /// </summary>
        public string QrCode
        {
            get { return qrCode; }
            set { Set(ref qrCode, value); }
        }

        public bool IsExecuting
        {
            get { return isExecuting; }
            set { Set(ref isExecuting, value); }
        }

        protected override void Load()
        {
            Amount = string.Empty;
            Message = string.Empty;
            QrCode = null;
        }

        private void Confirm()
        {
            double value;
            // A confirm pressed while the previous request still runs is dropped. The flag is set
            // only after validation passes, so an invalid entry never blocks later tries.
            if (IsExecuting)
            {
                return;
            }
            // Empty or non-numeric text fails TryParse, and the value must also be above zero, so
            // "0" or "-5" gets the same message as "abc".
            if (!double.TryParse(Amount, out value) || value <= 0)
            {
                Message = "请输入正确的金额";
                return;
            }
            // Only a withdrawal is checked against the cached balance. For example, 500 against a
            // balance of 300 is refused here without calling the service; a recharge has no upper
            // limit in this code.
            if (OperationType == BlanceOperationType.提现 && value > GlobalContext.Current.CustomerInfo.Balance)
            {
                Message = "可用余额不足";
                return;
            }
            IsExecuting = true;
            Message = string.Empty;
            // The service calls run off the UI thread, and the properties below are set from the
            // worker task.
            Task.Factory.StartNew(() =>
            {
                if (OperationType == BlanceOperationType.充值)
                {
                    var response = PhotoGrapherService.Recharge(value, GlobalContext.Current.BasicParam);
                    if (response.Success)
                    {
                        QrCode = response.Result.QrCode;
                        Message = "请扫码支付，支付完成后余额自动更新";
                    }
                    else
                    {
                        Message = response.Error.Message;
                    }
                }
                else
                {
                    var response = PhotoStudioService.Withdrawal(value, SmsCode, GlobalContext.Current.BasicParam);
                    Message = response.Success ? "提现申请已提交" : response.Error.Message;
                    if (response.Success)
                    {
                        // Runs the funds page's load command so its data is fetched again once the
                        // withdrawal is accepted.
                        GlobalContext.Current.VM.UserFundsPageVM.LoadCommand.Execute(null);
                    }
                }
                // Runs after either branch, whether or not the request succeeded.
                GlobalCommand.RefreshBalance();
                IsExecuting = false;
            });
        }
    }
}
