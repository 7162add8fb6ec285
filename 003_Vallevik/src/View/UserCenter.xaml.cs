/*
 * Account-area page that opens the export, deposit and password windows modally in response to
 * view-model messages. It shows the product button only for 工作室 users. It also shows an update dot
 * on the about entry when the server's client version differs from the running assembly's version.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace Vallevik.View
{
    /// <summary>
    /// UserCenter.xaml 的交互逻辑
    /// </summary>
    public partial class UserCenter : Page
    {
        public UserCenter()
        {
            InitializeComponent();
            // Each token opens a new centred window; the payload string is ignored.
            Messenger.Default.Register<string>(this, "openExportPage", p =>
            {
                new ExportTablePage() { WindowStartupLocation = WindowStartupLocation.CenterScreen }.ShowDialog();
            });

            Messenger.Default.Register<string>(this, "openDepositPage", p =>
            {
                new DepositPage() { WindowStartupLocation = WindowStartupLocation.CenterScreen }.ShowDialog();
            });

            Messenger.Default.Register<string>(this, "openUpdatePwdPage", p =>
            {
                new UpdatePwdPage() { WindowStartupLocation = WindowStartupLocation.CenterScreen }.ShowDialog();
            });

            Unloaded += UserCenter_Unloaded;
            // Products are a 工作室's page only.
            btn_product.Visibility = GlobalContext.Current.CustomerInfo.UserType == Model.Enums.UserType.工作室 ? Visibility.Visible : Visibility.Collapsed;

            #region 关于页面更新提示圆点初始化
            this.border_about_notify.Visibility = GlobalContext.Current.ServiceInfo.ClientVersion == Assembly.GetEntryAssembly().GetName().Version.ToString()
                ? Visibility.Collapsed
                : Visibility.Visible;
            #endregion
        }

        void UserCenter_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops later messages from opening windows once the page has been unloaded.
            Messenger.Default.Unregister(this);
        }
    }
}
