using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;

namespace Vallevik.View.UserPages
{
    /// <summary>
    /// The work folder, the password (by the old one or by SMS) and sign-out.
    /// </summary>
    public partial class SystemSettingPage : Page
    {
        public SystemSettingPage()
        {
            InitializeComponent();
            txtWorkDir.Text = GlobalContext.Current.UserConfig.OrderFileRootPath;
        }

        private void workDir_Changed(object sender, RoutedEventArgs e)
        {
            GlobalContext.Current.VM.SystemSettingPageVM.SetWorkDirCommand.Execute(null);
            txtWorkDir.Text = GlobalContext.Current.UserConfig.OrderFileRootPath;
        }

        /// <summary>
        /// UserCenter opens UpdatePwdPage on this message.
        /// </summary>
        private void btn_updatePwdBySms_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(string.Empty, "openUpdatePwdPage");
        }
    }
}
