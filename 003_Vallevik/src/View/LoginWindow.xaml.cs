/*
 * Sign-in window that hands its PasswordBox to the view model. It opens password recovery and
 * closes itself on the view model's Messenger tokens, unregistering them when closed.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Vallevik.ViewModel;

namespace Vallevik.View
{
    /// <summary>
    /// Sign in; opens the password recovery on "openForgetPwdPage" and closes on "login-success".
    /// </summary>
    public partial class LoginWindow : BaseWindow
    {
        public LoginWindow()
        {
            InitializeComponent();
            var vm = (LoginViewModel)DataContext;
            // PasswordBox.Password cannot be data-bound, so the view model is given the control to
            // read it.
            vm.PasswordBox = pwd;
            // The recovery dialog is shown directly in the handler, with no Dispatcher, so the
            // message must be sent on the UI thread.
            Messenger.Default.Register<string>(this, "openForgetPwdPage", p => new ForgetPwdPage { Owner = this }.ShowDialog());
            Messenger.Default.Register<string>(this, "login-success", p => Dispatcher.BeginInvoke(new Action(Close)));
            Loaded += (s, e) => vm.LoadCommand.Execute(null);
            Closed += (s, e) => Messenger.Default.Unregister(this);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
