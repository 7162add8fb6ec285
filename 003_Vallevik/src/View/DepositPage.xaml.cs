/*
 * Deposit window whose panels follow DepositViewModel.StepIndex. Messenger tokens let the view
 * model resize the window, load the payment page for a flow number and drive the SMS code
 * controls. StepChanged swaps the browser and the refund panels. Closing removes the step handler
 * and all Messenger registrations of this window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Vallevik.ViewModel;

namespace Vallevik.View
{
    /// <summary>
    /// The 工作室's deposit: pay it on the payment page (step 1), or ask for it back (steps 3 to 6).
    /// </summary>
    public partial class DepositPage : BaseWindow
    {
        private readonly DepositViewModel vm;

        public DepositPage()
        {
            InitializeComponent();
            // The payment page's WebBrowser is not drawn in a window with AllowsTransparency.
            AllowsTransparency = false;
            // Cast after InitializeComponent, since the DataContext is only in place from then on.
            vm = (DepositViewModel)DataContext;
            Messenger.Default.Register<Tuple<double, double>>(this, "changeWindowSize", size => Dispatcher.BeginInvoke(new Action(() =>
            {
                Width = size.Item1;
                Height = size.Item2;
            })));
            // The flow number is escaped before it goes into the query string, so a value such as
            // "a b" is sent as "a%20b".
            Messenger.Default.Register<string>(this, "openurl", flowNumber => Dispatcher.BeginInvoke(new Action(() =>
                browser.Navigate(GlobalContext.ServerAddress + "/pay?flowNumber=" + Uri.EscapeDataString(flowNumber)))));
            Messenger.Default.Register<string>(this, "smsCodeSent", text => Dispatcher.BeginInvoke(new Action(() => txtSmsSent.Text = text)));
            // The message text is ignored, and the message only starts the SMS button's wait.
            Messenger.Default.Register<string>(this, "smsButtonCountdown", text => Dispatcher.BeginInvoke(new Action(() => btn_sms.Wait())));
            Messenger.Default.Register<string>(this, "smsCodeError", text => Dispatcher.BeginInvoke(new Action(() => txtMessage.Text = text)));
            // Clears the error line, for example once a new code is requested or accepted.
            Messenger.Default.Register<string>(this, "smsCodeClear", text => Dispatcher.BeginInvoke(new Action(() => txtMessage.Text = string.Empty)));
            vm.PropertyChanged += StepChanged;
            Closed += (s, e) =>
            {
                vm.PropertyChanged -= StepChanged;
                Messenger.Default.Unregister(this);
            };
            // LoadCommand runs at Loaded, once the handlers above are registered, so the first
            // step change and messages it causes are shown.
            Loaded += (s, e) => vm.LoadCommand.Execute(null);
        }

        private void StepChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "StepIndex")
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The browser is shown for any step up to 2, including 0 before the first load.
                // Steps 3 to 6 each show one panel, and any step above 6 shows nothing.
                browser.Visibility = vm.StepIndex <= 2 ? Visibility.Visible : Visibility.Collapsed;
                panelUnfinished.Visibility = vm.StepIndex == 3 ? Visibility.Visible : Visibility.Collapsed;
                panelRefund.Visibility = vm.StepIndex == 4 ? Visibility.Visible : Visibility.Collapsed;
                panelSms.Visibility = vm.StepIndex == 5 ? Visibility.Visible : Visibility.Collapsed;
                panelDone.Visibility = vm.StepIndex == 6 ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
