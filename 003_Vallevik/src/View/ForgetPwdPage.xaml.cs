/*
 * A password-reset window that shows SMS-code status pushed through the MvvmLight messenger, gates
 * its next-step button on a code actually being sent, and limits the phone and code boxes to
 * digits. The constructor sets the static Current, registers three token-keyed string handlers,
 * resets the view model and runs its load command once the window loads. Unloaded drops the
 * handlers, and Closing clears Current.
 */
namespace Vallevik.View
{
    using GalaSoft.MvvmLight.Messaging;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Vallevik.Component;

    public partial class ForgetPwdPage : BaseWindow
    {
        /// <summary>
        /// Static handle to the open instance; it is set in the constructor and cleared on Closing,
        /// so it is null between windows.
        /// </summary>
        public static ForgetPwdPage Current;
        public ForgetPwdPage()
        {
            Current = this;
            this.InitializeComponent();

            // Handlers match on the token string, so a sender must use the same token and a string
            // payload to reach them.
            Messenger.Default.Register<string>(this, "smsCodeSent", p =>
            {
                SmsIndicatorTextBlock.Visibility = System.Windows.Visibility.Visible;
                SmsIndicatorTextBlock.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x91, 0xc3, 0xfe));
                SmsIndicatorTextBlock.Text = p;
                // Only a code really sent enables the next step; the empty clear sent before
                // the request does not.
                NextStepButton.IsEnabled = !string.IsNullOrEmpty(p);
            });

            // Errors show in red but leave NextStepButton as the last "smsCodeSent" message set
            // it.
            Messenger.Default.Register<string>(this, "smsCodeError", p =>
            {
                SmsIndicatorTextBlock.Visibility = System.Windows.Visibility.Visible;
                SmsIndicatorTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                SmsIndicatorTextBlock.Text = p;
            });

            Messenger.Default.Register<string>(this, "smsButtonCountdown", p =>
            {
                SmsCodeButton.Wait();
            });
            // Cleanup runs before Loaded fires, so the view model is reset before LoadCommand
            // executes.
            GlobalContext.Current.VM.ForgetPwdVM.Cleanup();
            Loaded += (s, e) => GlobalContext.Current.VM.ForgetPwdVM.LoadCommand.Execute(null);
            this.Unloaded += ForgetPwdPage_Unloaded;
        }
        void ForgetPwdPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes all three registrations for this instance, so a closed window no longer
            // receives messages.
            Messenger.Default.Unregister(this);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PhoneNmbTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed chunk is checked on its own: "5" passes, while "a" is marked handled and
            // never reaches the box.
            Regex re = new Regex("^([0-9]*)$");       //只能输入数字
            e.Handled = !re.IsMatch(e.Text);
        }

        private void PhoneNmbTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked here because a TextBox does not route it through PreviewTextInput.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void SmsCodeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            Regex re = new Regex("^([0-9]*)$");       //只能输入数字
            e.Handled = !re.IsMatch(e.Text);
        }

        private void SmsCodeTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void BaseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clears the static handle so code reading Current does not reach a closed window.
            Current = null;
        }
    }
}
