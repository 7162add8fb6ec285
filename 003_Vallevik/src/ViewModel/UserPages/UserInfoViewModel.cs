using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Vallevik.Services;
using Vallevik.View;
using static Vallevik.Model.Enums;
using System.Threading.Tasks;
using Vallevik.Model;
using System.Windows;

namespace Vallevik.ViewModel.UserPages
{
    public class UserInfoViewModel : BaseViewModel
    {
        #region Binding & Command
        /// <summary>
        /// 修改绑定命令
        /// </summary>
        public ICommand OpenModifyDialogCommand { get; set; }
        #endregion

        #region ctor

        public UserInfoViewModel()
        {
            OpenModifyDialogCommand = new RelayCommand(openModifyDialog);
        }
        #endregion
        #region 继承方法

        protected override void Load()
        {
            updateUserInfo();
        }

        #endregion

        #region Command methodes

        /// <summary>
        /// 更新用户信息
        /// </summary>
        private void updateUserInfo()
        {
            Task.Factory.StartNew(() =>
            {
                ApiResponse<CustomerInfo> response = null;
                // The branch follows UserType.影楼; which service serves that type rests on the
                // services shown.
                if (GlobalContext.Current.Customer.UserType == UserType.影楼)
                {
                    response = PhotoGrapherService.GetPhotoGrapherInfo(GlobalContext.Current.BasicParam);
                }
                else
                {
                    response = PhotoStudioService.GetPhotoStudioInfo(GlobalContext.Current.BasicParam);
                }
                // On failure the cached info is kept silently.
                if (!response.Success)
                {
                    return;
                }
                // Assigned from the worker thread, not through the Dispatcher.
                GlobalContext.Current.CustomerInfo = response.Result;
            });
        }
        #endregion
        #region Methodes

        /// <summary>
        /// 打开修改绑定窗口
        /// </summary>
        private void openModifyDialog()
        {
            var dialog = new AuthenticationWindow(2);
            dialog.ShowDialog();

        }
        #endregion
    }
}
