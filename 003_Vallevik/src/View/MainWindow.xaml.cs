/*
 * The main shell window. Its constructor registers Messenger handlers so that view models and
 * other windows can ask it to refresh the frame, reset after sign-out, or open the login, preview
 * and recharge dialogs. It also picks the icon, logo and title by GlobalContext.ClientType and
 * puts the program in the system tray. Closing the window only hides it, and the tray exit ends
 * the process after a confirmation, which warns more strongly while transfers are running.
 * Messenger registrations are dropped on Unloaded. The tray icon is disposed on Closed, on exit
 * and on ExitOnUpdate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Vallevik.Helper;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Windows.Shell;
using GalaSoft.MvvmLight.Messaging;
using Vallevik.Model;
using Vallevik.CalbeFen;

namespace Vallevik.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Static, so the tray balloon appears only the first time the window is hidden while the
        /// process runs.
        /// </summary>
        private static bool showTip = true;

        /// <summary>
        /// Static and created in the constructor. It is disposed by MainWindow_Closed, exit_Click
        /// and ExitOnUpdate.
        /// </summary>
        public static System.Windows.Forms.NotifyIcon NotifyIcon;

        /// <summary>
        /// Points to the most recently built instance. Other views use it as a dialog owner, for
        /// example CreateOrder in OrderManager.
        /// </summary>
        public static MainWindow Current;


        /// <summary>
        /// 未处理
        /// </summary>
        private SolidColorBrush Color_Unwanted = new SolidColorBrush(Color.FromRgb(106, 234, 45));

        /// <summary>
        /// 处理中
        /// </summary>
        private SolidColorBrush Color_Busy = new SolidColorBrush(Color.FromRgb(255, 135, 29));



        public MainWindow()
        {
            InitializeComponent();
            Normal();
            Current = this;

            // Senders may be on worker threads, so the frame refresh is marshalled with
            // Dispatcher.Invoke.
            Messenger.Default.Register<string>(this, "refreshPage", (string s) =>
            {
                this.Dispatcher.Invoke((Action)delegate()
                {
                    frame.Refresh();
                });
            });

            // Signed out (GlobalContext.Restart): fresh view models and the signed-out home page.
            Messenger.Default.Register<string>(this, "logout", (string p) =>
            {
                this.Dispatcher.Invoke((Action)delegate ()
                {
                    ViewModel.ViewModelLocator.Cleanup();
                    DataContext = GlobalContext.Current.VM.Main;
                    GlobalContext.Current.VM.Main.LoadCommand.Execute(null);
                });
            });

            Messenger.Default.Register<string>(this, "openlogin", (string p) =>
            {
                this.Dispatcher.Invoke((Action)delegate ()
                {
                    new LoginWindow { Owner = this }.ShowDialog();
                });
            });

            // LoginViewModel shows the signed-in menus itself only for a 影楼.
            Messenger.Default.Register<string>(this, "login-success", (string p) =>
            {
                // This handler runs on the sender's thread without the dispatcher. For a 工作室 user,
                // the window itself calls WhenUserLogin.
                if (GlobalContext.Current.Customer.UserType == Model.Enums.UserType.工作室)
                {
                    GlobalContext.Current.VM.Main.WhenUserLogin();
                }
            });

            // Previews open from any window: the create-order and repair file lists, the studio photos.
            Messenger.Default.Register<object>(this, "openPreview", p => this.Dispatcher.Invoke((Action)delegate ()
            {
                // Dispatcher.Invoke is synchronous, so a sender on another thread waits until the
                // preview dialog is closed.
                new PreviewWindow().ShowDialog();
            }));
            Messenger.Default.Register<object>(this, "openOtherImgPreview", p => this.Dispatcher.Invoke((Action)delegate ()
            {
                new OtherImgPreviewWindow().ShowDialog();
            }));

            // ShowDialog is called directly here, with no dispatcher, so this message has to be
            // sent from the UI thread.
            Messenger.Default.Register<string>(this, "openRechargePage", (string p) =>
            {
                var page = new RechargePage();
                page.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                page.ShowDialog();
            });

            // On unload, every Messenger registration made above for this window is removed at
            // once.
            this.Unloaded += new RoutedEventHandler(MainWindow_Unloaded);

            StreamResourceInfo iconInfo = null;
            BitmapImage logoImage = null;

            // ClientType 1 and 2 each pick their own tray icon, top logo and window icon.
            if (GlobalContext.ClientType == 1)
            {
                iconInfo = App.GetResourceStream(new Uri("pack://application:,,,/Vallevik.Resources;component/Resources/photographer.ico"));
                logoImage = new BitmapImage(new Uri("pack://application:,,,/Vallevik.Resources;component/Resources/logo_y.png"));
                Icon = new BitmapImage(new Uri("pack://application:,,,/Vallevik.Resources;component/Resources/photographer.ico"));
            }
            else if (GlobalContext.ClientType == 2)
            {
                iconInfo = App.GetResourceStream(new Uri("pack://application:,,,/Vallevik.Resources;component/Resources/vallevik.ico"));
                logoImage = new BitmapImage(new Uri("pack://application:,,,/Vallevik.Resources;component/Resources/logo_g.png"));
                Icon = new BitmapImage(new Uri("pack://application:,,,/Vallevik.Resources;component/Resources/studio.ico"));
            }
            topLogoImg.Source = logoImage;


            // ClientType 1 gives the "-影楼" title suffix, and any other value gives "-工作室".
            var windowTitle = GlobalContext.ClientType == 1 ? "-影楼" : "-工作室";
            // Builds the tray icon from the chosen icon stream and title text. Double-clicking it
            // runs notifyIcon_MouseDoubleClick, and its menu comes from GetTrayMenuList.
            NotifyIcon = WPFSystemTray.SetSystemTray(new SystemTrayParameter(iconInfo.Stream, "星河修图" + windowTitle, "星河修图" + windowTitle, 0, notifyIcon_MouseDoubleClick), GetTrayMenuList());
            NotifyIcon.Visible = true;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeChanged += MainWindow_SizeChanged;
            Closed += new EventHandler(MainWindow_Closed);
        }

        /// <summary>
        /// 当窗口关闭时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainWindow_Closed(object sender, EventArgs e)
        {
            if (NotifyIcon != null)
            {
                NotifyIcon.Dispose();
            }
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Two tray menu entries: "打开主面板" shows the window again, and "退出" ends the program through
        /// exit_Click.
        /// </summary>
        private List<SystemTrayMenu> GetTrayMenuList()
        {
            return new List<SystemTrayMenu>(){                            
                new SystemTrayMenu(){ Txt = "打开主面板",Icon = "",Click = mainWin_Click},                  
                new SystemTrayMenu(){ Txt = "退出",Icon = "/img/exit.png",Click = exit_Click}
            };
        }

        /// <summary>
        /// Brings back a window that btn_Close_Click hid, and gives it focus.
        /// </summary>
        private void mainWin_Click(object sender, EventArgs e)
        {
            this.Show();
            this.Activate();
        }

        private void exit_Click(object sender, EventArgs e)
        {
            bool? result;

            // The warning text depends on whether transfers are active. In both cases only an
            // explicit true continues, so dismissing the dialog (null) cancels the exit.
            if (GlobalContext.Current.VM.Transmission.TransmissionCount > 0)
            {
                result = TJMessageBox.ShowConfirm(this, "提示", "有文件正在上传或下载中，确定要关闭吗?", "");
                if (result != true)
                {
                    return;
                }
            }
            else
            {
                result = TJMessageBox.ShowConfirm(this, "提示", "您确定要关闭吗?", "");
                if (result != true)
                {
                    return;
                }
            }

            // The tray icon is removed and the click log posted before Environment.Exit. Exit is
            // forced this way because BaseWindow_Closing cancels every normal close.
            NotifyIcon.Dispose();
            Logger.ClickCollect.Post();

            Environment.Exit(Environment.ExitCode);
        }

        void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// Only removes the tray icon and leaves ending the process to the caller.
        /// </summary>
        public void ExitOnUpdate()
        {
            NotifyIcon.Dispose();
        }

        /// <summary>
        /// Removes the newest back entry after each navigation, so the frame's back stack stays
        /// empty.
        /// </summary>
        private void frame_Navigated(object sender, NavigationEventArgs e)
        {
            if (frame.CanGoBack)
            {
                frame.RemoveBackEntry();
            }
        }

        private void btn_min_Click(object sender, RoutedEventArgs e)
        {
            Min();
        }

        private void btn_max_normal_Click(object sender, RoutedEventArgs e)
        {
            MaxOrNormal();
        }

        private void notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.Show();
            this.Activate();
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps the process and its transfers running, and the window can be reopened
            // from the tray.
            Hide();
            NotifyIcon.Visible = true;
            if (showTip)
            {
              NotifyIcon.ShowBalloonTip(3, "提示", "程序已最小化到系统托盘", System.Windows.Forms.ToolTipIcon.Info);
                showTip = false;
            }
        }

        private void btn_Transmission_Click(object sender, RoutedEventArgs e)
        {

            // The flag is set before the modal window opens, to block a second one. This method
            // never clears it.
            if (!GlobalContext.Current.TransmissionWindowStatus)
            {
                GlobalContext.Current.TransmissionWindowStatus = true;
                new TransmissionWindow().ShowDialog();
            }
        }

        /// <summary>
        /// Closing the window any way (the task bar too) hides it to the tray like the close
        /// button; only the tray's "退出" ends the program.
        /// </summary>
        private void BaseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            btn_Close_Click(sender, null);
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ((ViewModel.MainViewModel)DataContext).LoadCommand.Execute(null);
            // With auto-login on and no signed-in customer, the login dialog opens through the
            // same "openlogin" handler, owned by this window.
            if (GlobalContext.Current.SystemConfig.AutoLogin && GlobalContext.Current.Customer == null)
            {
                Messenger.Default.Send(string.Empty, "openlogin");
            }
        }

        private void Btn_login_Click(object sender, RoutedEventArgs e)
        {

            // Goes through Messenger, so the login dialog is opened by the "openlogin" handler
            // registered in the constructor.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(null, "openlogin");

        }

        private void Btn_register_Click(object sender, RoutedEventArgs e)
        {
            // Registration starts with the user agreement dialog, shown modally.
            var userAgreement = new UserAgreementDialog();
            userAgreement.ShowDialog();
        }

        private void btn_verify_Click(object sender, RoutedEventArgs e)
        {
            new AuthenticationWindow(2).ShowDialog(); //type 1 查看资质 2 提交资质
        }

        private void BtnShowVerify_Click(object sender, RoutedEventArgs e)
        {
            new AuthenticationWindow(1).ShowDialog(); //type 1 查看资质 2 提交资质
        }
    }
}
