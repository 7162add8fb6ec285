/*
 * Code-behind for the change-password window. It exposes the open instance through Current and
 * reacts to view-model messages about SMS codes by updating an indicator, the confirm button and
 * the code button. It also runs the view model's load command when shown. The phone and SMS code
 * boxes accept digits only.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Vallevik.Model;
using GalaSoft.MvvmLight.Messaging;

namespace Vallevik.View
{
    /// <summary>
    /// UpdatePwdPage.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePwdPage : BaseWindow
    {
        /// <summary>
        /// Set by the constructor and reset to null in BaseWindow_Closing, so it is either the most
        /// recently built window or null.
        /// </summary>
        public static UpdatePwdPage Current;

        public UpdatePwdPage()
        {
            Current = this;
            InitializeComponent();
            // "smsCodeSent" shows the message in blue and enables ConfirmButton once a code is
            // really sent (the view model first sends an empty one as a clear).
            Messenger.Default.Register<string>(this, "smsCodeSent", (p) =>
            {
                SmsIndicatorTextBlock.Visibility = Visibility.Visible;
                SmsIndicatorTextBlock.Foreground = new SolidColorBrush(Color.FromArgb(255, 145, 195, 254));
                SmsIndicatorTextBlock.Text = p;
                ConfirmButton.IsEnabled = !string.IsNullOrEmpty(p);
            });

            // Errors show in red and leave ConfirmButton as it is.
            Messenger.Default.Register<string>(this, "smsCodeError", (p) =>
            {
                SmsIndicatorTextBlock.Visibility = Visibility.Visible;
                SmsIndicatorTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                SmsIndicatorTextBlock.Text = p;
            });

            // The payload is ignored; the message only starts the button's wait.
            Messenger.Default.Register<string>(this, "smsButtonCountdown", (p) =>
            {
                SmsCodeButton.Wait();
            });

            // The load command runs on every Loaded, after the message handlers above are
            // registered.
            Loaded += (s, e) => GlobalContext.Current.VM.UpdatePwdVM.LoadCommand.Execute(null);
            Unloaded += UpdatePwdPage_Unloaded;
        }

        void UpdatePwdPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Drops all three registrations, so the window no longer reacts to these tokens.
            Messenger.Default.Unregister(this);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 手机号输入框文本输入事件
        /// </summary>
        private void PhoneNmbTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // e.Text holds only the newly typed text; any non-digit makes the match fail and
            // Handled blocks it, so "12" passes and "1a" is stopped.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("^([0-9]*)$");
            e.Handled = !re.IsMatch(e.Text);
        }

        /// <summary>
        /// 手机号输入框按键事件
        /// </summary>
        private void PhoneNmbTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is also stopped at the key level, so it cannot enter the box either way.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 短信验证码输入框文本输入事件
        /// </summary>
        private void SmsCodeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same digits-only rule as the phone box.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("^([0-9]*)$");
            e.Handled = !re.IsMatch(e.Text);
        }

        /// <summary>
        /// 短信验证码输入框按键事件
        /// </summary>
        private void SmsCodeTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void BaseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Current = null;
        }
    }
}
