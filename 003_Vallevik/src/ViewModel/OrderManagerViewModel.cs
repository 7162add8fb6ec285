/*
 * Drives an order list screen. A status menu picks which orders to fetch, and a search calls
 * OrderService.SearchOrder on a background task, then refills OrderList one page at a time through
 * the dispatcher. A timer polls per-status counts into the menu items, and every finished search
 * also triggers a count refresh. Row buttons raise OrderCommand, which finds the order on the
 * current page and passes it to the shared NewOrderDetailVM. The detail view and the refused-order
 * flows fetch full order info first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Vallevik.Model;
using System.Windows.Input;
using Vallevik.Services;
using Vallevik.CalbeFen;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using static Vallevik.Model.Enums;
using System.Threading;
using Vallevik.Model.Api_Entites;
using Vallevik.Storage;
using System.Collections.Concurrent;
using System.Linq;

namespace Vallevik.ViewModel
{
    /// <summary>
    /// Every service call passes GlobalContext.Current.BasicParam, and the constructor reads
    /// GlobalContext.Current.Customer.UserType, so a customer must be set in the global context
    /// before this view model is constructed.
    /// </summary>
    public class OrderManagerViewModel : BaseViewModel
    {
        #region FA DAN
        public ICommand FaDanMenuCommand { get; set; }
        public ICommand ReFaDanMenuCommand { get; set; }
        #endregion

        public ICommand OpenOrderDetailCommand { get; set; }
        public ICommand OnPageIndexChangedCommand { get; set; }
        public ICommand SearchOrderCommand { get; set; }
        public ICommand SearchRefuseOrderListCommand { get; set; }
        public ICommand OrderCommand { get; set; }

        public IList<OrderStatusMenuModel> MenuList { get; set; }
        public IList<Order> OrderList { get; set; }
        public IList<Order> RefuseOrderList { get; set; }

        /// <summary>
        /// Load creates this timer, and UnLoad, Clear and the "unauthorized" message dispose it;
        /// the field is not set back to null after disposal.
        /// </summary>
        private Timer orderCountTimer;

        private OrderStatusMenuModel selectedMenu;
        /// <summary>
        /// Setting a non-null menu at once resets the view and searches from page 1, and a worker
        /// task separately clears that status's count on the server; setting null only raises the
        /// notification.
        /// </summary>
        public OrderStatusMenuModel SelectedMenu
        {
            get { return selectedMenu; }
            set
            {
                selectedMenu = value;
                RaisePropertyChanged("SelectedMenu");
                if (value != null)
                {
                    OnMenuChanged();
                    // clearSelectedMenuOrderCount reads the selectedMenu field when the task runs,
                    // not the value captured here.
                    Task.Factory.StartNew(clearSelectedMenuOrderCount);
                }
            }
        }

        /// <summary>
        /// One-based page number, which SearchOrderCore turns into a zero-based row offset.
        /// </summary>
        private int pageIndex;
        public int PageIndex
        {
            get { return pageIndex; }
            set
            {
                pageIndex = value;
                RaisePropertyChanged("PageIndex");
            }
        }

        private int pageSize;
        public int PageSize
        {
            get { return pageSize; }
            set
            {
                pageSize = value;
                RaisePropertyChanged("PageSize");
            }
        }

        /// <summary>
        /// Total matches across all pages as reported by the server; it is set to 0 when a search
        /// fails or returns no total.
        /// </summary>
        private int recordCount;
        public int RecordCount
        {
            get { return recordCount; }
            set
            {
                recordCount = value;
                RaisePropertyChanged("RecordCount");
            }
        }

        /// <summary>
        /// Busy flag, with WaitText as its message, raised around service calls in search, detail
        /// and refused-order flows.
        /// </summary>
        private bool isExecuting;
        public bool IsExecuting
        {
            get { return isExecuting; }
            set
            {
                isExecuting = value;
                RaisePropertyChanged("IsExecuting");
            }
        }

        private string waitText;
        public string WaitText
        {
            get { return waitText; }
            set
            {
                waitText = value;
                RaisePropertyChanged("WaitText");
            }
        }



        private int c1Width;
        public int C1Width
        {
            get { return c1Width; }
            set
            {
                c1Width = value;
                RaisePropertyChanged("C1Width");
            }
        }


        private int c2Width;
        public int C2Width
        {
            get { return c2Width; }
            set
            {
                c2Width = value;
                RaisePropertyChanged("C2Width");
            }
        }


        private int c3Width;
        public int C3Width
        {
            get { return c3Width; }
            set
            {
                c3Width = value;
                RaisePropertyChanged("C3Width");
            }
        }


        private int c4Width;
        public int C4Width
        {
            get { return c4Width; }
            set
            {
                c4Width = value;
                RaisePropertyChanged("C4Width");
            }
        }

        private bool isShowDetail;

        public bool IsShowDetail
        {
            get { return isShowDetail; }
            set
            {
                // Returning early on an unchanged value avoids redundant change notifications.
                if (value == isShowDetail) return;

                isShowDetail = value;

                RaisePropertyChanged("IsShowDetail");

            }
        }

        private string searchKey;
        public string SearchKey
        {
            get { return searchKey; }
            set
            {
                searchKey = value;
                RaisePropertyChanged("SearchKey");
            }
        }

        /// <summary>
        /// BeginTime and EndTime are sent to the server as yyyy-MM-dd strings, so their time of day
        /// is dropped.
        /// </summary>
        private DateTime beginTime;
        public DateTime BeginTime
        {
            get { return beginTime; }
            set
            {
                beginTime = value;
                RaisePropertyChanged("BeginTime");
            }
        }

        private DateTime endTime;
        public DateTime EndTime
        {
            get { return endTime; }
            set
            {
                endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }

        /// <summary>
        /// Fed both by the polled Count5 and by the TotalCount of the refused-order search.
        /// </summary>
        private int refuseOrderCount;
        public int RefuseOrderCount
        {
            get { return refuseOrderCount; }
            set
            {
                refuseOrderCount = value;
                RaisePropertyChanged("RefuseOrderCount");
            }
        }

        public OrderManagerViewModel()
        {
            PageIndex = 1;
            PageSize = 10;

            OrderList = new ObservableCollection<Order>();
            RefuseOrderList = new ObservableCollection<Order>();

            // The base menu holds the all-orders entry (TypeId null) plus TypeIds 7, 8 and 4;
            // MenuList[0] stays the all-orders entry and is used as the default and refresh
            // target.
            MenuList = new ObservableCollection<OrderStatusMenuModel> {
                new OrderStatusMenuModel{Name="全部订单",TypeId=null,IconUrl="pack://application:,,,/Vallevik.Resources;component/Resources/Menu/all_order.png"},
                new OrderStatusMenuModel{Name="待回件",TypeId=7,IconUrl="pack://application:,,,/Vallevik.Resources;component/Resources/Menu/order_serve.png"},
                new OrderStatusMenuModel{Name="已回件",TypeId=8,IconUrl="pack://application:,,,/Vallevik.Resources;component/Resources/Menu/order_backed.png"},
                new OrderStatusMenuModel{Name = "已完成",TypeId = 4,IconUrl = "pack://application:,,,/Vallevik.Resources;component/Resources/Menu/order_complete.png" }
            };

            // For UserType.影楼 the list becomes [null, 0, 7, 8, 4]. Otherwise, inserting 6 at index
            // 1 gives [null, 6, 7, 8, 4], and inserting 9 at index 4 gives [null, 6, 7, 8, 9, 4].
            if (GlobalContext.Current.Customer.UserType == UserType.影楼)
            {
                MenuList.Insert(1, new OrderStatusMenuModel { Name = "上传中", TypeId = 0, IconUrl = "pack://application:,,,/Vallevik.Resources;component/Resources/Menu/order_sending.png" });
            }
            else
            {
                MenuList.Insert(1, new OrderStatusMenuModel { Name = "接单", TypeId = 6, IconUrl = "pack://application:,,,/Vallevik.Resources;component/Resources/Menu/order_accept.png"});
                MenuList.Insert(4, new OrderStatusMenuModel { Name = "返修件", TypeId = 9, IconUrl = "pack://application:,,,/Vallevik.Resources;component/Resources/Menu/order_repair.png"});
            }
            // Loads full details for a refused order and hands it to CreateOrderVM before the
            // create-order screen is requested.
            ReFaDanMenuCommand = new RelayCommand<Order>(o =>
            {
                IsExecuting = true;
                WaitText = "正在查询订单详细信息";
                Task.Factory.StartNew(() => OrderService.GetOrderDetail(o.Guid, GlobalContext.Current.BasicParam))
                        .ContinueWith(r =>
                        {
                            this.IsExecuting = false;
                            var response = r.Result;
                            if (!response.Success)
                            {
                                // The error box is marshalled to the UI thread because this
                                // continuation runs on a worker thread.
                                Application.Current.Dispatcher.BeginInvoke(new Action(() => TJMessageBox.Show(null, "提示", response.Error.Message, "", null)));
                                return;
                            }
                            var order = response.Result;
                            o.OrderInfo = order;
                            // SetRefuseOrder runs before "createOrder" is sent so the create
                            // screen already holds the order when it opens; the refused-order
                            // panel is closed first.
                            GlobalContext.Current.VM.CreateOrderVM.SetRefuseOrder(o);
                            Messenger.Default.Send<object>(null, "closeRefuseOrderPanel");
                            Messenger.Default.Send(string.Empty, "createOrder");
                        });
            }, false);
            FaDanMenuCommand = new RelayCommand(() => Messenger.Default.Send(string.Empty, "createOrder"), false);
            // An "unauthorized" message stops the count polling.
            Messenger.Default.Register<string>(this, "unauthorized", msg =>
            {
                if (orderCountTimer != null)
                {
                    orderCountTimer.Dispose();
                }
            }, false);

            OpenOrderDetailCommand = new RelayCommand<Order>(OpenOrderDetail, false);
            // Re-searches with the PageIndex already set by the pager, whereas SearchOrderCommand
            // resets it to page 1.
            OnPageIndexChangedCommand = new RelayCommand(() => Task.Factory.StartNew(this.SearchOrderCore), false);
            SearchOrderCommand = new RelayCommand(SearchOrder, false);
            SearchRefuseOrderListCommand = new RelayCommand(SearchRefuseOrderList, false);
            OrderCommand = new RelayCommand<OrderCommand>(ExecuteOrderCommand, false);
        }

        #region METHODS
        /// <summary>
        /// Defaults the date range to the last month, and selecting MenuList[0] starts the first
        /// search. The timer first fires after 1000 ms and then every 30000 ms.
        /// </summary>
        protected override void Load()
        {
            SearchKey = string.Empty;
            BeginTime = DateTime.Now.AddMonths(-1);
            EndTime = DateTime.Now;
            SelectedMenu = MenuList[0];
            orderCountTimer = new Timer(refreshOrderCount, null, 1000, 30000);
        }

        /// <summary>
        /// Leaving the page stops its count timer; the next Load starts a new one.
        /// </summary>
        protected override void UnLoad()
        {
            if (orderCountTimer != null)
            {
                orderCountTimer.Dispose();
            }
        }

        /// <summary>
        /// Resets paging, key and list for the next visit; the timer is disposed here as well.
        /// </summary>
        protected override void Clear()
        {
            PageIndex = 1;
            SearchKey = string.Empty;
            OrderList.Clear();
            IsShowDetail = false;
            orderCountTimer.Dispose();
        }

        /// <summary>
        /// Both branches end in OnMenuChanged. The direct call covers the case where the first menu
        /// is already selected; the count-clear task would return at once there anyway, since its
        /// TypeId is null.
        /// </summary>
        public void RefreshOrderList()
        {
            if (SelectedMenu != MenuList[0])
            {
                SelectedMenu = MenuList[0];
            }
            else
            {
                OnMenuChanged();
            }
        }

        /// <summary>
        /// Unlike a menu change, this keeps the current page, search key and dates.
        /// </summary>
        public void CloseDetailAndRefresh()
        {
            IsShowDetail = false;
            Task.Factory.StartNew(this.SearchOrderCore);
        }

        /// <summary>
        /// Clearing the key means a menu switch always searches without text, using the current
        /// date range, from page 1.
        /// </summary>
        private void OnMenuChanged()
        {
            this.IsShowDetail = false;

            this.SearchKey = null;

            SearchOrder();
        }

        private void SearchOrder()
        {
            PageIndex = 1;
            Task.Factory.StartNew(SearchOrderCore);
        }

        /// <summary>
        /// Timer callback on a thread-pool thread; the state argument is unused.
        /// </summary>
        private void refreshOrderCount(object state)
        {
            this.RefreshOrderCount();
        }

        /// <summary>
        /// The flag skips a poll while one is in flight. It is cleared as soon as the response
        /// arrives, before the menu counts are written.
        /// </summary>
        private bool orderCountRefreshing = false;
        public void RefreshOrderCount()
        {
            if (orderCountRefreshing)
                return;
            orderCountRefreshing = true;

            Task.Factory.StartNew(() =>
            {
                var response = OrderService.GetOrderCount(GlobalContext.Current.BasicParam);

                this.orderCountRefreshing = false;

                if (response.Success)
                {
                    // Menus with TypeId 0, 6 and 9 exist only for one user type each, so they are
                    // null-checked; the entries for null, 4, 7 and 8 are in the base list for
                    // every user type.
                    var menu = MenuList.FirstOrDefault(m => m.TypeId == 0);
                    if (menu != null)
                    {
                        menu.Count = response.Result.Count0;
                    }

                    menu = MenuList.FirstOrDefault(m => m.TypeId == 6);
                    if (menu != null)
                    {
                        menu.Count = response.Result.Count6;
                    }

                    menu = MenuList.FirstOrDefault(m => m.TypeId == 9);
                    if (menu != null)
                    {
                        menu.Count = response.Result.Count9;
                    }


                    MenuList.FirstOrDefault(m => !m.TypeId.HasValue).Count = response.Result.AllCount;
                    MenuList.FirstOrDefault(m => m.TypeId == 4).Count = response.Result.Count4;
                    MenuList.FirstOrDefault(m => m.TypeId == 7).Count = response.Result.Count7;
                    MenuList.FirstOrDefault(m => m.TypeId == 8).Count = response.Result.Count8;

                    // Count5 drives the refused-order badge; a zero count also empties
                    // RefuseOrderList on the UI thread.
                    RefuseOrderCount = response.Result.Count5;
                    if (RefuseOrderCount == 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => RefuseOrderList.Clear()));
                    }

                }
            });
        }

        /// <summary>
        /// Skipped for the all-orders menu (TypeId null) and for menus whose count is already 0.
        /// The local count is zeroed only after the server reports success.
        /// </summary>
        private void clearSelectedMenuOrderCount()
        {
            if (selectedMenu.Count == 0 || selectedMenu.TypeId == null)
            {
                return;
            }

            var response = OrderService.ClearOrderCount(selectedMenu.TypeId.Value, GlobalContext.Current.BasicParam);
            if (response.Success)
            {
                selectedMenu.Count = 0;
            }
        }

        /// <summary>
        /// Runs on a worker thread and blocks on the service call; list changes go through the
        /// dispatcher.
        /// </summary>
        private void SearchOrderCore()
        {
            WaitText = "正在查询订单信息";
            IsExecuting = true;

            // The offset is (PageIndex - 1) * PageSize, so page 3 with a size of 10 skips 20 rows
            // and requests 10.
            var response = OrderService.SearchOrder(SelectedMenu.TypeId, SearchKey, BeginTime.ToString("yyyy-MM-dd"), EndTime.ToString("yyyy-MM-dd"), (PageIndex - 1) * PageSize, PageSize, GlobalContext.Current.BasicParam);

            IsExecuting = false;
            if (!response.Success)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OrderList.Clear();
                    RecordCount = 0;

                    Messenger.Default.Send(0, "calculationColumn");
                }));

                return;
            }

            RecordCount = response.Result.TotalCount.HasValue ? response.Result.TotalCount.Value : 0;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                OrderList.Clear();

                // Items is checked for null before Count() because Max below needs a non-empty
                // sequence.
                if (response.Result.Items == null || response.Result.Items.Count() == 0)
                {
                    // An empty page resets the button columns too.
                    Messenger.Default.Send(0, "calculationColumn");
                    return;
                }

                foreach (var order in response.Result.Items)
                {
                    // Each button is stamped with its order's Guid so that ExecuteOrderCommand can
                    // find the order from command.OrderGuid.
                    if (order.ButtonVisibility != null && order.ButtonVisibility.Count > 0)
                    {
                        foreach (var c in order.ButtonVisibility)
                        {
                            c.OrderGuid = order.Guid;
                        }
                    }

                    //优先恢复上传任务
                    order.RunningJob = StorageManager.Current.Jobs.Values.FirstOrDefault(j => j.OrderGuid == order.Guid);

                    // A matching StorageManager job is attached before the order is added, so rows
                    // for orders with a stored job show it immediately.
                    OrderList.Add(order);
                }

                // The widest row sets the column count: orders with 2, 3 and no buttons give 3,
                // which is sent as "calculationColumn".
                var maxButtonCount = response.Result.Items.Max(o => o.ButtonVisibility == null ? 0 : o.ButtonVisibility.Count());

                Messenger.Default.Send(maxButtonCount, "calculationColumn");
            }));

            // Each search also refreshes the menu counts; the guard flag skips this call while a
            // poll is still running.
            RefreshOrderCount();
        }

        /// <summary>
        /// Opens the panel before the data arrives, then fetches the first 10 orders with status 5
        /// and no key or date filter.
        /// </summary>
        private void SearchRefuseOrderList()
        {
            RefuseOrderList.Clear();

            Messenger.Default.Send<object>(null, "openRefuseOrderPanel");

            Task.Factory.StartNew(() => OrderService.SearchOrder(5, string.Empty, string.Empty, string.Empty, 0, 10, GlobalContext.Current.BasicParam))
                .ContinueWith(r =>
                {

                    var response = r.Result;
                    if (response.Success)
                    {
                        // A null Items list or a missing TotalCount both count as zero, and the
                        // list is then left empty.
                        RefuseOrderCount = response.Result.Items == null || !response.Result.TotalCount.HasValue ? 0 : response.Result.TotalCount.Value;
                        if (RefuseOrderCount == 0)
                        {
                            return;
                        }

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            foreach (var i in response.Result.Items)
                            {
                                RefuseOrderList.Add(i);
                            }
                        }));
                    }
                });
        }

        /// <summary>
        /// The detail view model receives the order before IsShowDetail flips, so the detail view
        /// binds to the loaded order.
        /// </summary>
        private void OpenOrderDetail(Order order)
        {
            WaitText = "正在查询订单详细信息";
            IsExecuting = true;

            Task.Factory.StartNew(() => OrderService.GetOrderDetail(order.Guid, GlobalContext.Current.BasicParam))
                .ContinueWith(r =>
                {
                    this.IsExecuting = false;

                    var response = r.Result;
                    if (!response.Success)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => TJMessageBox.Show(null, "提示", response.Error.Message, "", null)));
                        return;
                    }

                    var o = response.Result;

                    order.OrderInfo = o;

                    GlobalContext.Current.VM.NewOrderDetailVM.CurrentOrder = order;
                    IsShowDetail = true;
                });
        }

        /// <summary>
        /// Only orders on the current page can be found; unknown GUIDs and ids outside 1 to 7 do
        /// nothing. Ids 2 and 5 call GetOrderDetail synchronously on the calling thread.
        /// </summary>
        private void ExecuteOrderCommand(OrderCommand command)
        {
            var order = OrderList.FirstOrDefault(o => o.Guid.Equals(command.OrderGuid));
            if (order == null)
            {
                return;
            }

            //取消订单
            if (command.Id == 1)
            {
                GlobalContext.Current.VM.NewOrderDetailVM.CancelUpload(order, false);
                return;
            }

            //退单
            if (command.Id == 2)
            {
                // Full details are attached to the order before CancelOrder runs; on failure the
                // server's error message is shown instead.
                var orderResponse = OrderService.GetOrderDetail(order.Guid, GlobalContext.Current.BasicParam);
                if (orderResponse.Success)
                {
                    order.OrderInfo = orderResponse.Result;
                    GlobalContext.Current.VM.NewOrderDetailVM.CancelOrder(order, false);
                }
                else
                {
                    TJMessageBox.Show(null, "提示", orderResponse.Error.Message, "", null);
                }

                return;
            }

            //确认预约
            if (command.Id == 3)
            {
                GlobalContext.Current.VM.NewOrderDetailVM.AcceptOrder(order, false);
                return;
            }

            //后期处理完成
            if (command.Id == 4)
            {
                GlobalContext.Current.VM.NewOrderDetailVM.FormalOrder(order, false);
                return;
            }

            //下载文件
            if (command.Id == 5)
            {
                var response = OrderService.GetOrderDetail(order.Guid, GlobalContext.Current.BasicParam);
                if (response.Success)
                {
                    // Picks the last chat entry whose Guid equals CompletedFileMessageKey;
                    // lastMessage is null when no entry matches, and it is passed to DownloadFile
                    // as is.
                    var lastMessage = response.Result.Chat.LastOrDefault(c => c.Guid == response.Result.CompletedFileMessageKey);
                    GlobalContext.Current.VM.NewOrderDetailVM.DownloadFile(order, lastMessage);
                }
                else
                {
                    TJMessageBox.Show(null, "提示", response.Error.Message, "", null);
                }

                return;
            }

            //返修
            if (command.Id == 6)
            {
                GlobalContext.Current.VM.NewOrderDetailVM.PostRequire(order, false);
                return;
            }

            //完成订单
            if (command.Id == 7)
            {
                GlobalContext.Current.VM.NewOrderDetailVM.CompleteOrder(order, false);
                return;
            }
        }
        #endregion
    }
}
