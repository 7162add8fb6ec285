/*
 * Drives the funds page. It keeps two paged record lists: income and expense entries, and either
 * recharge records or withdrawal records. UserType picks the service for each query: 1 uses
 * PhotoGrapherService, and any other value uses PhotoStudioService. Each query runs on a
 * background task and fills its ObservableCollection on the UI thread. A failed query clears that
 * list and shows the error. The recharge and withdrawal commands share one page, opened by the
 * "openRechargePage" message. They tell it apart by the OperationType set on RechargeVM just
 * before the message is sent.
 */
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Windows;
using Vallevik.Model;
using System.Windows.Input;
using static Vallevik.Model.Enums;
using System.Threading.Tasks;
using Vallevik.Services;
using Vallevik.CalbeFen;

namespace Vallevik.ViewModel.UserPages
{
    public class UserFundsPageViewModel : BaseViewModel
    {
        #region binding and command
        private int userType;
        public int UserType
        {
            get { return userType; }
            set 
            {
                userType = value;
                RaisePropertyChanged("UserType");
            }
        }

        /// <summary>
        /// Rows per page, set to 30 in the constructor.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Page indexes start at 1. The query offset is (index - 1) * PageSize, so page 3 at 30
        /// rows starts at 60 and asks for 30.
        /// </summary>
        private int billPageIndex = 1;
        public int BillPageIndex
        {
            get { return billPageIndex; }
            set 
            {
                billPageIndex = value;
                RaisePropertyChanged("BillPageIndex");
            }
        }

        /// <summary>
        /// Total matching records reported by the server, as opposed to the rows on the current
        /// page.
        /// </summary>
        private int billRecordCount;
        public int BillRecordCount
        {
            get { return billRecordCount; }
            set 
            {
                billRecordCount = value;
                RaisePropertyChanged("BillRecordCount");
            }
        }

        private int rwPageIndex = 1;
        public int RwPageIndex
        {
            get { return rwPageIndex; }
            set 
            {
                rwPageIndex = value;
                RaisePropertyChanged("RwPageIndex");
            }
        }

        private int rwRecordCount;
        public int RwRecordCount
        {
            get { return rwRecordCount; }
            set 
            {
                rwRecordCount = value;
                RaisePropertyChanged("RwRecordCount");
            }
        }

        /// <summary>
        /// Holds the code from the last SMS check so it can be passed on to the withdrawal page.
        /// </summary>
        public string SmsCode { get; set; }

        /// <summary>
        /// 打开提现窗口
        /// </summary>
        public ICommand OpenWithdrawalCommand { get; set; }
        /// <summary>
        /// 打开充值界面
        /// </summary>
        public ICommand OpenRechargeCommand { get; set; }
        /// <summary>
        /// 导出表格
        /// </summary>
        public ICommand ExportTableCommand { get; set; }
        /// <summary>
        /// 充值提现记录翻页
        /// </summary>
        public ICommand RechargePageIndexChangeCommand { get; set; }
        /// <summary>
        /// 账户记录翻页
        /// </summary>
        public ICommand BillPageIndexChangeCommand { get; set; }

        public ObservableCollection<BalanceRecordInfo> RechargePutforwardRecordList { get; set; }

        public ObservableCollection<BalanceRecordInfo> AccountRecordList { get; set; }
        #endregion
        public UserFundsPageViewModel()
        {
            PageSize = 30;
            RechargePutforwardRecordList = new ObservableCollection<BalanceRecordInfo>();
            AccountRecordList = new ObservableCollection<BalanceRecordInfo>();
            OpenWithdrawalCommand = new RelayCommand(openWithdrawalDialog);
            ExportTableCommand = new RelayCommand(openExportDialog);
            OpenRechargeCommand = new RelayCommand(openRechargeDialog);
            RechargePageIndexChangeCommand = new RelayCommand(rechargePageIndexChange);
            BillPageIndexChangeCommand = new RelayCommand(billPageIndexChange);
        }

        protected override void Load()
        {
            // UserType is set before both searches because they read it to choose a service.
            UserType = GlobalContext.Current.Customer.TypeId;
            SearchAccountRecord();
            SearchRechargePutforwardRecord();
            // Also asks for a balance refresh, done through GlobalCommand.
            GlobalCommand.RefreshBalance();
        }

        #region commands methods
        /// <summary>
        /// 查看账户收支记录
        /// </summary>
        private void SearchAccountRecord()
        {
            Task.Factory.StartNew(() =>
            {
                ApiResponse<BalanceRecord> response = null;
                if (userType == 1)
                {
                    // User type 1 pages through PhotoGrapherService's account records. Every other
                    // type uses PhotoStudioService's.
                    response = PhotoGrapherService.GetAccountRecordList((BillPageIndex - 1) * PageSize, PageSize, GlobalContext.Current.BasicParam);
                }
                else
                {
                    response = PhotoStudioService.GetAccountRecordList((BillPageIndex - 1) * PageSize, PageSize, GlobalContext.Current.BasicParam);
                }
                if (!response.Success)
                {
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        this.AccountRecordList.Clear();
                        CalbeFen.TJMessageBox.Show(null, "收支明细记录加载失败", response.Error.Message);
                    }));
                    return;
                }
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    BillRecordCount = response.Result.TotalCount;
                    this.AccountRecordList.Clear();
                    // The list is cleared and refilled rather than replaced, so the view keeps the
                    // same bound collection.
                    foreach (var model in response.Result.Items)
                    {
                        this.AccountRecordList.Add(model);
                    }
                }));

            });
        }

        /// <summary>
        /// 查看充值提现记录
        /// </summary>
        private void SearchRechargePutforwardRecord()
        {
            Task.Factory.StartNew(() =>
            {
                ApiResponse<BalanceRecord> response = null;
                if (UserType == 1)
                {
                    // For user type 1 this list holds recharge records; for other types it holds
                    // withdrawal records, from a different call.
                    response = PhotoGrapherService.GetRechargeRecordList((rwPageIndex - 1) * PageSize, PageSize, GlobalContext.Current.BasicParam);
                }
                else
                {
                    response = PhotoStudioService.GetWithdrawList((rwPageIndex - 1) * PageSize, PageSize, GlobalContext.Current.BasicParam);
                }
                if (!response.Success)
                {
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        this.RechargePutforwardRecordList.Clear();
                        CalbeFen.TJMessageBox.Show(null, "充值/提现记录加载失败", response.Error.Message);
                    }));
                    return;
                }
                
                    // The total count is assigned here on the worker thread, while the list rows
                    // are updated through the dispatcher.
                    RwRecordCount = response.Result.TotalCount;
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        this.RechargePutforwardRecordList.Clear();
                        foreach (var model in response.Result.Items)
                        {
                            this.RechargePutforwardRecordList.Add(model);
                        }
                    }));
            });
        }

        /// <summary>
        /// Re-queries using the page index the view has already bound, so the index must change
        /// before this command runs.
        /// </summary>
        private void rechargePageIndexChange()
        {
            SearchRechargePutforwardRecord();
        }

        /// <summary>
        /// Re-queries the account records using the current BillPageIndex.
        /// </summary>
        private void billPageIndexChange()
        {
            SearchAccountRecord();
        }

        /// <summary>
        /// 打开提现窗口
        /// </summary>
        private void openWithdrawalDialog()
        {
            // A null or empty code means the SMS check was not completed, so the withdrawal page
            // does not open.
            SmsCode = SMSValidateWindow.Show("申请提现", SendSMSType.工作室提现申请, GlobalContext.Current.CustomerInfo.UserType);
            if (string.IsNullOrEmpty(SmsCode))
            {
                return;
            }
            // The code and the operation type go to RechargeVM before the message, so the page
            // reads them when it opens.
            GlobalContext.Current.VM.RechargeVM.SmsCode = SmsCode;
            GlobalContext.Current.VM.RechargeVM.OperationType = BlanceOperationType.提现;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(string.Empty, "openRechargePage");
        }
        /// <summary>
        /// 打开导出界面
        /// </summary>
        private void openExportDialog()
        {
            // Sends a message only; the receiver opens the export page.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(string.Empty, "openExportPage");
        }
        /// <summary>
        /// 打开充值窗口
        /// </summary>
        public void openRechargeDialog()
        {
            // Sets the recharge mode and sends the same message that opens the withdrawal page.
            GlobalContext.Current.VM.RechargeVM.OperationType = BlanceOperationType.充值;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(string.Empty, "openRechargePage");
        }

        #endregion
    }
}
