/*
 * Shows a modal dialog for an SMS code. The send button asks the backend for a code for the chosen
 * operation and starts the button's countdown. OK closes the dialog with the trimmed code, which
 * the caller must check, since the window only requires it to be non-empty.
 */
using System.Windows;
using Vallevik.Model;
using Vallevik.Services;
using Vallevik.View;
using static Vallevik.Model.Enums;

namespace Vallevik.CalbeFen
{
    /// <summary>
    /// Sends the SMS code of an operation and asks for it back.
    /// </summary>
    public partial class SMSValidateWindow : BaseWindow
    {
        private SendSMSType smsType;
        private UserType userType;

        public SMSValidateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The code typed, or null when cancelled.
        /// </summary>
        public static string Show(string title, SendSMSType smsType, UserType userType)
        {
            var window = new SMSValidateWindow { smsType = smsType, userType = userType, Title = title, Owner = MainWindow.Current };
            window.txtTitle.Text = title;
            return window.ShowDialog() == true ? window.txtCode.Text.Trim() : null;
        }

        private void btn_sms_Click(object sender, RoutedEventArgs e)
        {
            var param = GlobalContext.Current.BasicParam;
            // 工作室提现申请 and 修改密码 have their own endpoints; every other type goes to
            // SendUpdateSmsCode with the user type.
            ApiResponse response = smsType == SendSMSType.工作室提现申请 ? PhotoStudioService.SendWithdrawalSms(param)
                : smsType == SendSMSType.修改密码 ? SystemConfigService.SendUpdatePwdSmsCode(param)
                : SystemConfigService.SendUpdateSmsCode(userType, param);
            txtMessage.Text = response.Success ? string.Empty : response.Error.Message;
            if (response.Success)
            {
                // The countdown starts only after the backend accepted, so a failed send can be
                // retried at once.
                btn_sms.Wait();
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtCode.Text.Trim()))
            {
                txtMessage.Text = "请输入验证码";
                return;
            }
            // Setting DialogResult closes the dialog, and Show then returns the trimmed code.
            DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
