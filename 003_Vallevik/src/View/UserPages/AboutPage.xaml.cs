using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Vallevik.View.UserPages
{
    /// <summary>
    /// This client's version against the backend's (ServiceInfo), with the download of a newer one.
    /// </summary>
    public partial class AboutPage : Page
    {
        public AboutPage()
        {
            InitializeComponent();
            var service = GlobalContext.Current.ServiceInfo;
            var version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            txtVersion.Text = "当前版本：" + version;
            txtLatest.Text = "最新版本：" + service.ClientVersion;
            btn_update.Visibility = service.ClientVersion != version && !string.IsNullOrEmpty(service.ClientDownloadUrl) ? Visibility.Visible : Visibility.Collapsed;
            txtService.Text = string.Format("客服电话：{0}  客服QQ：{1}", service.Phone, service.QQ);
        }

        /// <summary>
        /// The download starts and the program ends, so the new version can be installed.
        /// </summary>
        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(GlobalContext.Current.ServiceInfo.ClientDownloadUrl);
            MainWindow.Current.ExitOnUpdate();
            Application.Current.Shutdown();
        }
    }
}
