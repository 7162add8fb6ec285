/*
 * Provides the system settings page commands. They choose and open the folder for order files,
 * open the change-password dialog, and log out. The folder path lives in the shared user config,
 * which is saved as soon as a new folder is chosen. Logging out asks for confirmation and then
 * hands over to GlobalContext.Restart.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Vallevik.Helper;
using Vallevik.View;

namespace Vallevik.ViewModel.UserPages
{
    public class SystemSettingPageViewModel : BaseViewModel
    {
        #region Binding & Command

        /// <summary>
        /// 工作文件保存路径设置命令
        /// </summary>
        public ICommand SetWorkDirCommand { get; set; }
        /// <summary>
        /// 修改密码命令
        /// </summary>
        public ICommand UpdatePwdCommand { get; set; }
        /// <summary>
        /// 注销命令
        /// </summary>
        public ICommand LogoutCommand { get; set; }
        /// <summary>
        /// 打开工作目录
        /// </summary>
        public ICommand OpenWorkDirCommand { get; set; }

        #endregion

        public SystemSettingPageViewModel()
        {
            SetWorkDirCommand = new RelayCommand(setWorkDir);
            UpdatePwdCommand = new RelayCommand(openModifyPasswordDialog);
            LogoutCommand = new RelayCommand(logout);
            OpenWorkDirCommand = new RelayCommand(openWorkDir);
        }

        protected override void Load()
        {
        }


        #region commands methods
        /// <summary>
        /// 配置工作文件保存目录
        /// </summary>
        private void setWorkDir()
        {
            // An empty result means the folder picker was cancelled, so nothing changes.
            var dir = FileDialogHelper.SelectSingleFolder(MainWindow.Current);
            if (!string.IsNullOrEmpty(dir))
            {
                // Picking the same folder again skips the save.
                if (dir == GlobalContext.Current.UserConfig.OrderFileRootPath)
                {
                    return;//路径没有改变
                }
                // The new path is set in memory before saving. If Save throws, the message shows
                // but the in-memory path keeps the new value.
                GlobalContext.Current.UserConfig.OrderFileRootPath = dir;
                try
                {
                    GlobalContext.Current.UserConfig.Save();
                }
                catch (Exception ex)
                {
                    CalbeFen.TJMessageBox.Show(null, "提示", ex.Message);
                }
            }
            
        }

        /// <summary>
        /// 打开工作空间
        /// </summary>
        private void openWorkDir()
        {
            // An empty path or a folder that is gone is not opened, since Process.Start would throw.
            if (string.IsNullOrEmpty(GlobalContext.Current.UserConfig.OrderFileRootPath) || !System.IO.Directory.Exists(GlobalContext.Current.UserConfig.OrderFileRootPath))
            {
                return;
            }
            // Starting a folder path opens it in the system file browser.
            Process.Start(GlobalContext.Current.UserConfig.OrderFileRootPath);
        }
        /// <summary>
        /// 打开修改密码窗口
        /// </summary>
        private void openModifyPasswordDialog()
        {
            var dialog = new ModifyPasswordWindow();
            // The dialog's result is not used; the dialog does its own work.
            dialog.ShowDialog();
        }

        /// <summary>
        /// 注销
        /// </summary>
        private void logout()
        {
            var result = CalbeFen.TJMessageBox.ShowConfirm(null, "提示", "您确定要注销吗?");
            // Anything but an explicit yes stops the logout, including a dialog closed without an
            // answer (null).
            if (result != true)
            {
                return;
            }
            GlobalContext.Restart();
        }
        #endregion
    }
}
