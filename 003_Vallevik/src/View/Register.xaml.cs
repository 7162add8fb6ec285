/*
 * The registration window's code-behind. It starts the SMS button countdown on "reg-sms-ok",
 * closes on "login-success", and runs the view model's LoadCommand once loaded.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Vallevik.ViewModel;

namespace Vallevik.View
{
    /// <summary>
    /// Registration: the SMS button counts down on "reg-sms-ok"; the window closes on "login-success".
    /// </summary>
    public partial class Register : BaseWindow
    {
        /// <summary>
        /// Points to the most recently constructed Register window.
        /// </summary>
        public static Register Current;

        public Register()
        {
            Current = this;
            InitializeComponent();
            // Messenger callbacks are posted through the window's Dispatcher, so the button and
            // Close are touched on the UI thread.
            Messenger.Default.Register<string>(this, "reg-sms-ok", p => Dispatcher.BeginInvoke(new Action(() => btn_sms.Wait())));
            Messenger.Default.Register<string>(this, "login-success", p => Dispatcher.BeginInvoke(new Action(Close)));
            Loaded += (s, e) => ((RegisterViewModel)DataContext).LoadCommand.Execute(null);
            // Removes every registration held for this window, so the messages stop reaching it
            // after it closes.
            Closed += (s, e) => Messenger.Default.Unregister(this);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
