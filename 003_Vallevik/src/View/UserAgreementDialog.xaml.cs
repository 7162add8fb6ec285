/*
 * Borderless, draggable window that shows the server's agreement page in a browser control;
 * agreeing closes it and opens the registration window.
 */
using System.Windows;
using System.Windows.Controls;
using Vallevik.Model;

namespace Vallevik.View
{
    /// <summary>
    /// UserAgreementDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UserAgreementDialog : BaseWindow
    {
        public UserAgreementDialog()
        {
            InitializeComponent();
            this.WindowStyle = WindowStyle.None;
            this.CanDragMove = true;
            this._WindowState = BaseWindowState.Normal;
            this.AllowsTransparency = false;
            // Style is cleared so that no style overrides the plain, non-transparent settings
            // above.
            this.Style = null;
        }

        /// <summary>
        /// The agreement is the backend's page, like the studio page of StudioDetailWindow.
        /// </summary>
        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            uaBrowser.Navigate(GlobalContext.ServerAddress + "/agreement");
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btn_agree_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes first; Register then runs modally, so this handler returns only
            // after registration closes.
            this.Close();
            new Register().ShowDialog();
        }
    }
}
