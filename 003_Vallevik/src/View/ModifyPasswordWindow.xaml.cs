/*
 * Validates the three password boxes, then calls SystemConfigService.ModifyPassword on a
 * background task and marshals the result back through the dispatcher. A running flag ignores
 * further clicks until that result is handled.
 */
using System.Windows;
using Vallevik.Component;
using Vallevik.Model;
using Vallevik.Services;
using Vallevik.CalbeFen;

namespace Vallevik.View
{
    /// <summary>
    /// ModifyPasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyPasswordWindow : BaseWindow
    {
        public ModifyPasswordWindow()
        {   
            InitializeComponent();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Set before the task starts and cleared in the dispatched callback, so clicks during a
        /// request return at once.
        /// </summary>
        bool running = false;
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (running)
                return;

            var oldPassword = this.txtOldPassword.Password;
            var newPassword = this.txtNewPassword.Password;
            var renewPassword = this.txtNewPasswordConfirm.Password;

            // Clears the last message; only the first failing check below writes one.
            txtError.Text = "";

            if (string.IsNullOrEmpty(oldPassword))
            {
                txtError.Text = "请输入原始密码";
                return;
            }
            if (string.IsNullOrEmpty(newPassword))
            {
                txtError.Text = "请输入新密码";
                return;
            }

            if (string.IsNullOrEmpty(renewPassword))
            {
                txtError.Text = "请输入确认密码";
                return;
            }

            if (newPassword != renewPassword)
            {
                txtError.Text = "两次密码输入不一致";
                return;
            }


            running = true;

            // The service call runs off the UI thread; controls are touched only inside
            // BeginInvoke.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var response = SystemConfigService.ModifyPassword(oldPassword, newPassword, GlobalContext.Current.BasicParam);

                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        if (response.Success)
                        {
                            // Shown while this window is still open, as its owner.
                            TJMessageBox.Show(this, "提示", "密码已修改");
                            this.Close();
                        }
                        else
                        {
                            // The window stays open showing the service error, so the user can
                            // retry.
                            txtError.Text = response.Error.Message;
                        }

                        // Cleared on either outcome, so the next click runs the handler again.
                        running = false;
                    }));

            });

        }


    }
}
