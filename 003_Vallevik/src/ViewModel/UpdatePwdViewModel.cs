/*
 * Drives a password change confirmed by an SMS code. sendSms asks the server to send the code and,
 * on success, enables confirm and tells the view through the messenger to show a note and start a
 * countdown; failures go out on the "smsCodeError" channel. ConfirmCommand reads both passwords
 * from the UpdatePwdPage password boxes, checks they are non-empty, equal and at least six
 * characters, then sends code and new password in one call and moves StepIndex to 3 on success.
 * Load resets the fields and the step before each use.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Vallevik.View;
using GalaSoft.MvvmLight.Messaging;
using Vallevik.CalbeFen;
using Vallevik.Model;
using Vallevik.Services;
namespace Vallevik.ViewModel
{
    public class UpdatePwdViewModel : BaseViewModel
    {
        #region 构造、属性
        private int stepIndex;
        private bool confirmEnabled;
        private string stepText;
        private string message;
        private string pwd;
        private string confirmPwd;
        private string smsCode;

        public UpdatePwdViewModel()
        {

            // The StepIndex setter also fills StepText, so this sets the title too.
            this.StepIndex = 1;
            SendSmsCommand = new RelayCommand(sendSms);
            ConfirmCommand = new RelayCommand(checkData);
        }
        /// <summary>
        /// 步骤指数。1 身份验证，2 设置密码， 3 成功
        /// </summary>
        public int StepIndex
        {
            get { return stepIndex; }
            set
            {
                stepIndex = value;
                RaisePropertyChanged("StepIndex");
                // Values other than 1, 2 and 3, such as 0, get the fallback text.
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

        public bool ConfirmEnabled
        {
            get { return confirmEnabled; }
            private set
            {
                confirmEnabled = value;
                RaisePropertyChanged("ConfirmEnabled");
            }
        }
        /// <summary>
        /// 底部步骤文字
        /// </summary>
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
        public string Pwd
        {
            get { return pwd; }
            set
            {
                pwd = value;
                RaisePropertyChanged("Pwd");
                // DiffPwd is recomputed whenever either password changes; the comparison is exact
                // and case-sensitive and calls Equals on ConfirmPwd, so ConfirmPwd must already
                // hold a string.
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
                DiffPwd = !ConfirmPwd.Equals(Pwd);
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
        private bool diffPwd;
        public bool DiffPwd
        {
            get { return diffPwd; }
            set
            {
                diffPwd = value;
                RaisePropertyChanged("DiffPwd");
            }
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        public ICommand SendSmsCommand { get; set; }
        /// <summary>
        /// 确定修改
        /// </summary>
        public ICommand ConfirmCommand { get; set; }

        #endregion
        protected override void Load()
        {
            // The chain assigns right to left, so ConfirmPwd is already empty when the Pwd setter
            // compares against it.
            SmsCode = Pwd = ConfirmPwd = string.Empty;
            StepIndex = 1;
            // Confirm stays disabled until a code has been sent successfully.
            ConfirmEnabled = false;
        }
        private void checkData()
        {
            // The local checks come first, so the server is called only with two matching
            // passwords of at least six characters.
            if (checkPwdConsistency())
            {
                verifySms();
            }
        }
        private void sendSms()
        {
            //先清除消息
            Messenger.Default.Send<string>(string.Empty, "smsCodeSent");

            BoolApiResponse response = null;
            // The call is synchronous; the command returns only after the server answers.
            response = SystemConfigService.SendUpdatePwdSmsCode(GlobalContext.Current.BasicParam);

            if (response.Success)
            {
                Messenger.Default.Send<string>("发送成功", "smsCodeSent");
                // The payload is empty; the channel alone tells the view to start its countdown.
                Messenger.Default.Send<string>(string.Empty, "smsButtonCountdown");
                ConfirmEnabled = true;
            }
            else
            {
                Messenger.Default.Send<string>(response.Error.Message, "smsCodeError");
            }

        }

        private void verifySms()
        {
            BoolApiResponse response = null;
            // The password is read from the page's pwd box again rather than relying on the
            // current Pwd value.
            Pwd = UpdatePwdPage.Current.pwd.Password;
            response = SystemConfigService.UpdatePwd(SmsCode, this.Pwd, GlobalContext.Current.BasicParam);

            // A failed response and a successful one with Result false both count as a wrong code;
            // the fixed text is used only when no error object came back.
            if (!response.Success || response.Result == false)
            {
                var message = response.Error == null ? "验证码错误" : response.Error.Message;
                Messenger.Default.Send<string>(message, "smsCodeError");
            }
            else
            {
                // The password is already changed, so step 1 leads to the success step, which also
                // updates StepText.
                StepIndex = 3;
            }
        }
        private bool checkPwdConsistency()
        {
            // Clearing Message first keeps an old warning from staying on screen after a later
            // check.
            Message = "";
            Pwd = UpdatePwdPage.Current.pwd.Password;
            // Setting ConfirmPwd after Pwd leaves DiffPwd computed from both fresh values.
            ConfirmPwd = UpdatePwdPage.Current.confirmPwd.Password;
            // Empty input fails without any message.
            if (string.IsNullOrEmpty(Pwd) || string.IsNullOrEmpty(ConfirmPwd))
                return false;
            if (DiffPwd)
            {
                Message = "密码不一致";
                return false;
            }
            // Length is checked only after the match: two equal entries of "abc12" pass the match
            // and fail here with five characters.
            if (Pwd.Length < 6)
            {
                Message = "密码至少六位";
                return false;
            }
            return true;
        }
    }
}
