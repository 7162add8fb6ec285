/*
 * Drives the deposit window through numbered steps. Each StepIndex value sets a heading and a
 * window size, then sends that size under "changeWindowSize" so the view can resize itself. Load
 * picks the first step from DepositStatus and HasUnfinishedOrder, so the caller must set both
 * first. For an unpaid deposit, Load also starts the payment on a background task, which sends the
 * returned flow number under "openurl". The refund path goes from RefundDepositCommand to
 * SendSmsCommand and then CheckSmsCodeCommand, and results reach the view as Messenger tokens, not
 * as properties.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using Vallevik.Model;
using static Vallevik.Model.Enums;
using Vallevik.Services;

namespace Vallevik.ViewModel
{
    public class DepositViewModel : BaseViewModel
    {
        private Double depositAmount;
        public Double DepositAmount
        {
            get { return depositAmount; }
            set
            {
                depositAmount = value;
                RaisePropertyChanged("DepositAmount");
            }
        }
        /// <summary>
        /// Passed to PayDeposit by payDeposit. Set it before Load, because Load starts the payment
        /// at once when the deposit is unpaid.
        /// </summary>
        private Int32 depositTypeId;
        public Int32 DepositTypeId
        {
            get { return depositTypeId; }
            set
            {
                depositTypeId = value;
                RaisePropertyChanged("DepositTypeId");
            }
        }
        /// <summary>
        /// Read only by Load. Unlike its neighbours it raises no change notification, so it has to
        /// be set before Load runs.
        /// </summary>
        public DepositStatusType DepositStatus { get; set; }
        private int stepIndex;
        public int StepIndex
        {
            get { return stepIndex; }
            set
            {
                stepIndex = value;
                RaisePropertyChanged("StepIndex");
                // Each case fixes the heading and size together. For example, step 3 gives 400 by
                // 166. Any value outside 1 to 6, including 0, falls to the default of 400 by 300.
                switch (value)
                {
                    case 1:
                        StepText = "支付宝充值";
                        WindowWidth = 1080;
                        WindowHeight = 1000;
                        break;
                    case 2:
                        StepText = "保证金";
                        WindowWidth = 400;
                        WindowHeight = 350;
                        break;
                    case 3:
                        StepText = "暂时无法退保证金";
                        WindowWidth = 400;
                        WindowHeight = 166;
                        break;
                    case 4:
                        StepText = "确认退保证金";
                        WindowWidth = 400;
                        WindowHeight = 200;
                        break;
                    case 5:
                        StepText = "退保证金验证身份";
                        WindowWidth = 400;
                        WindowHeight = 240;
                        break;
                    case 6:
                        StepText = "退保证金";
                        WindowWidth = 400;
                        WindowHeight = 350;
                        break;
                    default:
                        StepText = "保证金";
                        WindowWidth = 400;
                        WindowHeight = 300;
                        break;
                }
                // Sent after the switch on every assignment, even when the step does not change,
                // as a (width, height) tuple.
                Messenger.Default.Send(new Tuple<double, double>(WindowWidth, WindowHeight),
                 "changeWindowSize");
            }
        }
        private string stepText;
        public string StepText
        {
            get { return stepText; }
            private set
            {
                stepText = value;
                RaisePropertyChanged("StepText");
            }
        }
        /// <summary>
        /// Read by Load to choose step 3 when true and step 4 when false.
        /// </summary>
        private bool hasUnfinishedOrder;
        public bool HasUnfinishedOrder
        {
            get { return hasUnfinishedOrder; }
            set
            {
                hasUnfinishedOrder = value;
                RaisePropertyChanged("HasUnfinishedOrder");
            }
        }
        /// <summary>
        /// Bound from the view and sent unchanged with the refund request in verifySms.
        /// </summary>
        private string smsCode;
        public string SmsCode
        {
            get { return smsCode; }
            set
            {
                smsCode = value;
                RaisePropertyChanged("SmsCode");
            }
        }
        /// <summary>
        /// Becomes true only after a code is sent successfully. Nothing in this class sets it back
        /// to false.
        /// </summary>
        private bool nextStepEnabled;
        public bool NextStepEnabled
        {
            get { return nextStepEnabled; }
            private set
            {
                nextStepEnabled = value;
                RaisePropertyChanged("NextStepEnabled");
            }
        }

        private double windowHeight;

        public double WindowHeight
        {
            get { return windowHeight; }
            private set
            {
                windowHeight = value;
                RaisePropertyChanged("WindowHeight");
            }
        }

        private double windowWidth;

        public double WindowWidth
        {
            get { return windowWidth; }
            private set
            {
                windowWidth = value;
                RaisePropertyChanged("WindowWidth");
            }
        }

        public System.Windows.Input.ICommand RefundDepositCommand { get; set; }
        public System.Windows.Input.ICommand SendSmsCodeCommand { get; set; }
        public System.Windows.Input.ICommand CheckSmsCodeCommand { get; set; }
        public System.Windows.Input.ICommand SendSmsCommand { get; set; }
        /// <summary>
        /// RefundDepositCommand only moves StepIndex up by one, for example from step 4 to step 5.
        /// Step 6 is reached through CheckSmsCodeCommand.
        /// </summary>
        public DepositViewModel()
        {
            SendSmsCommand = new RelayCommand(sendSms);
            RefundDepositCommand = new RelayCommand(() => StepIndex++);
            CheckSmsCodeCommand = new RelayCommand(verifySms);
        }

        #region LoadPage
        /// <summary>
        /// An unpaid status opens step 1 and starts the payment. Otherwise an unfinished order
        /// gives step 3, and no unfinished order gives step 4, where the refund path starts.
        /// </summary>
        protected override void Load()
        {
            if (DepositStatus == DepositStatusType.未付)
            {
                StepIndex = 1;
                payDeposit();
            }
            else
            {
                if (HasUnfinishedOrder)
                {
                    StepIndex = 3;
                }
                else
                {
                    StepIndex = 4;
                }
            }
        }
        #endregion

        #region 发送验证码
        private void sendSms()
        {
            Messenger.Default.Send(string.Empty, "smsCodeSent");    //消除提示消息
            // Called directly on the thread that runs the command, so the window waits for the
            // reply.
            ApiResponse sendResponse = PhotoStudioService.SendRefundDepositSms(GlobalContext.Current.BasicParam);
            if (sendResponse.Success)
            {
                Messenger.Default.Send("发送成功", "smsCodeSent");
                Messenger.Default.Send(string.Empty, "smsButtonCountdown");
                NextStepEnabled = true;
            }
            else
            {
                // A failed reply that carries no Error object falls back to a fixed message.
                string message = sendResponse.Error == null ? "验证码错误" : sendResponse.Error.Message;
                Messenger.Default.Send(message, "smsCodeError");
            }
        }
        #endregion

        #region 核对验证码
        private void verifySms()
        {
            Messenger.Default.Send(string.Empty, "smsCodeClear");   //消除提示消息
            // SmsCode goes with the refund request itself, with no separate check call. On failure
            // the step stays where it is and the message goes out under "smsCodeError".
            ApiResponse sendResponse = PhotoStudioService.RefundDeposit(SmsCode, GlobalContext.Current.BasicParam);
            if (!sendResponse.Success)
            {
                string message = sendResponse.Error == null ? "验证码错误" : sendResponse.Error.Message;
                Messenger.Default.Send(message, "smsCodeError");
                return;
            }
            // User center page 5 is refreshed before the step advances, for example from 5 to 6.
            GlobalContext.Current.VM.UserCenterVM.RefreshPage(5);
            StepIndex++;
        }
        #endregion

        /// <summary>
        /// Runs the request on a thread-pool task after a 500 ms pause. Only a successful reply is
        /// acted on, so a failed payment sends nothing.
        /// </summary>
        private void payDeposit()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(500);
                ApiResponse<DepositFlowNumber> response = PhotoStudioService.PayDeposit(DepositTypeId,
                    GlobalContext.Current.BasicParam);
                if (response.Success)
                {
                    // Sent from the background thread, not the UI thread.
                    Messenger.Default.Send(response.Result.flowNumber, "openurl");
                }
            });
            // Runs at once on the caller's thread without waiting for the task, so it comes before
            // the delayed payment request is made.
            GlobalContext.Current.VM.UserCenterVM.RefreshPage(5);
        }
    }
}
