/*
 * Shows the signed-in customer's profile and opens the binding and deposit pages. The profile
 * lives in GlobalContext and is refreshed on Load by a background service call, chosen by user
 * type; a failed call keeps the previous profile. The deposit command runs two blocking service
 * calls on a background task. It fills the shared deposit view model from their results and the
 * profile, then sends the "openDepositPage" message on the UI thread.
 */
using System.Linq;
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

        /// <summary>
        /// 工作室: the deposit page, told the deposit state, its type and whether orders are unfinished.
        /// </summary>
        public ICommand OpenDepositCommand { get; set; }

        /// <summary>
        /// The profile shown, as last loaded.
        /// </summary>
        public CustomerInfo CustomerInfo => GlobalContext.Current.CustomerInfo;
        #endregion

        #region ctor

        public UserInfoViewModel()
        {
            OpenModifyDialogCommand = new RelayCommand(openModifyDialog);
            // The deposit work is wrapped in a task so the two service calls do not block the UI
            // thread.
            OpenDepositCommand = new RelayCommand(() => Task.Factory.StartNew(openDeposit));
        }
        #endregion
        #region 继承方法

        protected override void Load()
        {
            updateUserInfo();
        }

        #endregion

        #region Command methods

        /// <summary>
        /// 更新用户信息
        /// </summary>
        private void updateUserInfo()
        {
            Task.Factory.StartNew(() =>
            {
                ApiResponse<CustomerInfo> response = null;
                // A 影楼 user loads PhotoGrapherService info; every other type loads
                // PhotoStudioService info.
                if (GlobalContext.Current.Customer.UserType == UserType.影楼)
                {
                    response = PhotoGrapherService.GetPhotoGrapherInfo(GlobalContext.Current.BasicParam);
                }
                else
                {
                    response = PhotoStudioService.GetPhotoStudioInfo(GlobalContext.Current.BasicParam);
                }
                if (!response.Success)
                {
                    return;
                }
                GlobalContext.Current.CustomerInfo = response.Result;
                // CustomerInfo is a computed property over GlobalContext, so the change is
                // announced by hand after the stored value is replaced.
                RaisePropertyChanged("CustomerInfo");
            });
        }
        #endregion
        #region Methods

        /// <summary>
        /// 打开修改绑定窗口
        /// </summary>
        private void openDeposit()
        {
            var types = PhotoStudioService.GetDepositType(GlobalContext.Current.BasicParam);
            var orders = OrderService.SearchOrder(null, string.Empty, string.Empty, string.Empty, 0, 1000, GlobalContext.Current.BasicParam);
            // If either call fails, nothing opens and no message is shown.
            if (!types.Success || !orders.Success)
            {
                return;
            }
            var deposit = GlobalContext.Current.VM.DepositVM;
            // A recognizance above 0 counts as paid, and that amount is shown. Otherwise the
            // amount is the first deposit type's. For example, a recognizance of 0 with a first
            // type amount of 500 shows unpaid, 500.
            deposit.DepositStatus = CustomerInfo.Recognizance > 0 ? DepositStatusType.已付 : DepositStatusType.未付;
            deposit.DepositTypeId = types.Result.First().id;
            deposit.DepositAmount = CustomerInfo.Recognizance > 0 ? CustomerInfo.Recognizance : types.Result.First().amount;
            // Unfinished means any returned order is 服务中, 试修中, 返修中 or 投诉中.
            deposit.HasUnfinishedOrder = orders.Result.Items.Any(o => o.OrderStatus == OrderStatus.服务中 || o.OrderStatus == OrderStatus.试修中
                || o.OrderStatus == OrderStatus.返修中 || o.OrderStatus == OrderStatus.投诉中);
            // The message goes out through the dispatcher because this method runs on a background
            // task.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() => GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(string.Empty, "openDepositPage")));
        }

        private void openModifyDialog()
        {
            // The dialog's result is not used.
            var dialog = new AuthenticationWindow(2);
            dialog.ShowDialog();

        }
        #endregion
    }
}
