/*
 * Certification window whose mode is passed to the view model through a static ViewType. Fields
 * that apply only to client type 2 are hidden for other clients. Once the view model reports that
 * certification is done, the form and the submit button disappear.
 */
using System.Windows;
using Vallevik.ViewModel;

namespace Vallevik.View
{
    /// <summary>
    /// The certification form: type 1 views the qualification, type 2 submits it. A 工作室 also
    /// gives its Alipay account and identity card.
    /// </summary>
    public partial class AuthenticationWindow : BaseWindow
    {
        public static AuthenticationWindow Current;

        public AuthenticationWindow(int type)
        {
            Current = this;
            // Set as a static before InitializeComponent and before the Loaded LoadCommand, so the
            // view model sees this window's type.
            AuthenticationViewModel.ViewType = type;
            InitializeComponent();
            var vm = (AuthenticationViewModel)DataContext;
            // Alipay and identity card fields apply only to client type 2. Every other client gets
            // them collapsed.
            if (GlobalContext.ClientType != 2)
            {
                lblAlipay.Visibility = panelAlipay.Visibility = lblIdCard.Visibility = panelIdCard.Visibility = Visibility.Collapsed;
            }
            System.ComponentModel.PropertyChangedEventHandler viewOnly = (s, e) =>
            {
                if (e.PropertyName == "ViewAuthenticationOk")
                {
                    // When ViewAuthenticationOk is true, the form and post button are collapsed;
                    // otherwise they are shown. BeginInvoke puts the change on this window's
                    // thread.
                    Dispatcher.BeginInvoke(new System.Action(() => form.Visibility = btnPost.Visibility = vm.ViewAuthenticationOk ? Visibility.Collapsed : Visibility.Visible));
                }
            };
            vm.PropertyChanged += viewOnly;
            // Removing the handler on close stops the view model from touching this window's
            // controls afterwards.
            Closed += (s, e) => vm.PropertyChanged -= viewOnly;
            Loaded += (s, e) => vm.LoadCommand.Execute(null);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
