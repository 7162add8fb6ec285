/*
 * Runs a three-step password recovery: confirm the phone with an SMS code, set a new password,
 * then show success. StepIndex sets the heading for each step. sendSms requests a code and enables
 * the next button. verifySms advances only on a confirmed code. confirmPwdChange reads both
 * password boxes from the page, checks them and submits the phone, code and new password. Every
 * service call is made directly on the command's thread, and errors reach the view through
 * Messenger tokens, Message or a message box.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;
using Vallevik.Services;
using Vallevik.View;
using GalaSoft.MvvmLight.Messaging;
using Vallevik.Model;

namespace Vallevik.ViewModel
{
    public class ForgetPwdViewModel : BaseViewModel
    {
        private int stepIndex;
        private bool nextStepEnabled;
        private string stepText;
        private string message;
        private string phoneNumber;
        private string pwd;
        private string confirmPwd;
        private string smsCode;
        private bool diffPwd;

        public ForgetPwdViewModel()
        {
            StepIndex = 1;
            SendSmsCommand = new RelayCommand(sendSms);
            NextStepCommand = new RelayCommand(verifySms);
            ConfirmNewPwdCommand = new RelayCommand(confirmPwdChange);
        }

        public int StepIndex
        {
            get { return stepIndex; }
            set
            {
                stepIndex = value;
                RaisePropertyChanged("StepIndex");
                // Values 1 to 3 choose a heading. Any other value, such as the 0 set by Cleanup,
                // gives the default.
                switch (value)
                {
                    case 1:
                        StepText = "找回密码-身份验证";
                        break;
                    case 2:
                        StepText = "设置新密码";
                        break;
                    case 3:
                        StepText = "找回成功";
                        break;
                    default:
                        StepText = "忘记密码";
                        break;
                }
            }
        }
        public bool NextStepEnabled
        {
            get { return nextStepEnabled; }
            private set
            {
                nextStepEnabled = value;
                RaisePropertyChanged("NextStepEnabled");
            }
        }
        public string StepText
        {
            get { return stepText; }
            private set
            {
                stepText = value;
                RaisePropertyChanged("StepText");
            }
        }
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                RaisePropertyChanged("Message");
            }
        }
        public string PhoneNumber
        {
            get { return phoneNumber; }
            set
            {
                phoneNumber = value;
                RaisePropertyChanged("PhoneNumber");
            }
        }
        public string Pwd
        {
            get { return pwd; }
            set
            {
                pwd = value;
                RaisePropertyChanged("Pwd");
                // Both setters recompute DiffPwd by calling Equals on ConfirmPwd, so ConfirmPwd
                // must be non-null before Pwd is set, or this throws.
                DiffPwd = !ConfirmPwd.Equals(Pwd);
            }
        }
        public string ConfirmPwd
        {
            get { return confirmPwd; }
            set
            {
                confirmPwd = value;
                RaisePropertyChanged("ConfirmPwd");
                // string.Equals compares ordinally and is case-sensitive. A null Pwd counts as
                // different, so DiffPwd becomes true.
                DiffPwd = !ConfirmPwd.Equals(Pwd);
            }
        }
        public bool DiffPwd
        {
            get { return diffPwd; }
            set
            {
                diffPwd = value;
                RaisePropertyChanged("DiffPwd");
            }
        }
        public string SmsCode
        {
            get { return smsCode; }
            set
            {
                smsCode = value;
                RaisePropertyChanged("SmsCode");
            }
        }

        public ICommand NextStepCommand { get; set; }
        public ICommand ConfirmNewPwdCommand { get; set; }
        public ICommand SendSmsCommand { get; set; }

        protected override void Load()
        {
            // The assignments run right to left. ConfirmPwd becomes empty first, which gives
            // DiffPwd true against a null Pwd, and then Pwd becomes empty, which gives false.
            PhoneNumber = Pwd = ConfirmPwd = string.Empty;
            StepIndex = 1;
            NextStepEnabled = false;
        }

        #region 发送验证码
        private void sendSms()
        {
            Messenger.Default.Send(string.Empty, "smsCodeSent");    //消除提示消息
            BoolApiResponse sendResponse = null;
            // The phone number is sent as typed, with no format check here.
            sendResponse = SystemConfigService.SendFindPwdSmsCode(PhoneNumber, GlobalContext.Current.BasicParam);

            if (sendResponse.Success)
            {
                Messenger.Default.Send("发送成功", "smsCodeSent");
                Messenger.Default.Send(string.Empty, "smsButtonCountdown");
                NextStepEnabled = true;
            }
            else
            {
                Messenger.Default.Send(sendResponse.Error.Message, "smsCodeError");
            }
        }
        #endregion

        #region 核对验证码
        private void verifySms()
        {
            BoolApiResponse response = null;
            response = SystemConfigService.VerifyFindPwdSmsCode(PhoneNumber, SmsCode, GlobalContext.Current.BasicParam);
            // The code passes only when the call succeeds and Result is true. Otherwise the step
            // stays at 1 and the message goes out under "smsCodeError".
            if (!response.Success || response.Result == false)
            {
                string message = response.Error == null ? "验证码错误" : response.Error.Message;
                Messenger.Default.Send(message, "smsCodeError");
                return;
            }
            StepIndex++;
        }
        #endregion

        private void confirmPwdChange()
        {
            // The passwords come from the page's password boxes, not from bindings. Assigning them
            // here also updates DiffPwd before it is tested below.
            Pwd = ForgetPwdPage.Current.pwd.Password;
            ConfirmPwd = ForgetPwdPage.Current.confirmPwd.Password;
            if (string.IsNullOrEmpty(Pwd) || string.IsNullOrEmpty(ConfirmPwd))
            {
                Message = "请输入密码";
                return;
            }
            if (DiffPwd)
            {
                Message = "密码不一致";
                return;
            }
            BoolApiResponse response = null;
            // The SMS code confirmed in step 1 is sent again along with the new password.
            response = SystemConfigService.UpdateFindPwd(PhoneNumber, SmsCode, Pwd, GlobalContext.Current.BasicParam);

            if (!response.Success)
            {
                Vallevik.CalbeFen.TJMessageBox.Show(ForgetPwdPage.Current,
                            "提示",
                            response.Error.Message);
                return;
            }
            StepIndex++;
        }

        /// <summary>
        /// Sets the step back to 0, which shows the default heading, and clears the code. The phone
        /// and passwords are reset later by Load.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            StepIndex = 0;
            StepText = "";
            SmsCode = "";
        }
    }
}
