/*
 * Order actions reached from the detail view and from list rows share a common path. Most server
 * calls go through Run, which sets IsExecuting, calls the service on a task, shows any error
 * through Tell, runs an optional callback and then calls Refresh. Refresh uses fromDetail to
 * choose between closing the detail and reloading only the list; the order count is refreshed in
 * both cases. Transfers become Jobs handed to StorageManager.Current, and the CurrentOrder setter
 * links a running job to its chat message. FormalOrder, CompleteOrder and OpenMessage make their
 * first service call synchronously on the calling thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Vallevik.CalbeFen;
using Vallevik.Core.View;
using Vallevik.Helper;
using Vallevik.Model;
using Vallevik.Services;
using Vallevik.Storage;
using Vallevik.View;
using static Vallevik.Model.Enums;

namespace Vallevik.ViewModel
{
    /// <summary>
    /// The order detail and the actions on an order, from its detail or its row in the list
    /// (fromDetail false): cancel an upload, 退单, accept, 后期处理完成, download results, repair,
    /// complete with a comment, append a comment, complain, pay.
    /// </summary>
    public class NewOrderDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for CurrentOrder; written only through its setter, which prepares the
        /// chat.
        /// </summary>
        private Order currentOrder;
        private bool isExecuting;

        public NewOrderDetailViewModel()
        {
            // Closing hands off to the order list view model, which also reloads.
            CloseCommand = new RelayCommand(() => GlobalContext.Current.VM.OrderVM.CloseDetailAndRefresh());
            // A null message, such as a row with nothing attached, ends in the "没有可下载的文件" notice
            // inside DownloadFile.
            DownloadMessageCommand = new RelayCommand<OrderChatMessage>(m => DownloadFile(CurrentOrder, m));
            // A 影楼 downloads the returned results, a 工作室 the files it was last sent.
            DownloadStepCommand = new RelayCommand(() => DownloadFile(CurrentOrder, GlobalContext.Current.Customer.UserType == UserType.影楼
                ? Info.Chat.LastOrDefault(m => m.Guid == Info.CompletedFileMessageKey)
                : Info.Chat.LastOrDefault(m => m.MessageType == MessageType.文件消息 && m.UserType == UserType.影楼 && m.StatusId != 6)));
            // Loads the message's files into the file list window.
            OpenMessageCommand = new RelayCommand<OrderChatMessage>(OpenMessage);
            // Appending requires an existing score (Score > 0) and no appended comment yet.
            AppendCommentCommand = new RelayCommand(AppendComment, () => Info != null && Info.Score > 0 && string.IsNullOrEmpty(Info.CommentAgain));
            // Available while the server allows a complaint and none has been filed.
            ComplaintCommand = new RelayCommand(Complain, () => Info != null && Info.CanComplaint && !Info.HasComplaint);
            CancelComplaintCommand = new RelayCommand(CancelComplaint, () => Info != null && Info.CanCancelComplaint);
            // Only a 影楼 can pay, and only when PaymentStatusId is 0; PayWindow opens modally with
            // the order's Guid and total.
            PayCommand = new RelayCommand(() => new PayWindow(CurrentOrder.Guid, CurrentOrder.OrderTotal) { Owner = MainWindow.Current }.ShowDialog(),
                () => Info != null && Info.PaymentStatusId == 0 && GlobalContext.Current.Customer.UserType == UserType.影楼);
        }

        public ICommand CloseCommand { get; set; }
        public ICommand DownloadMessageCommand { get; set; }
        public ICommand DownloadStepCommand { get; set; }
        public ICommand OpenMessageCommand { get; set; }
        public ICommand AppendCommentCommand { get; set; }
        public ICommand ComplaintCommand { get; set; }
        public ICommand CancelComplaintCommand { get; set; }
        public ICommand PayCommand { get; set; }

        /// <summary>
        /// The order shown, with its OrderInfo.
        /// </summary>
        public Order CurrentOrder
        {
            get { return currentOrder; }
            // Accepts null; the loop then sees an empty sequence and only the notifications run.
            set
            {
                currentOrder = value;
                // A missing OrderInfo or Chat is handled the same way as no messages.
                foreach (var message in value?.OrderInfo?.Chat ?? Enumerable.Empty<OrderChatMessage>())
                {
                    // Each message is converted before the view sees it.
                    message.Convert();
                    Job job;
                    // Jobs are keyed by order Guid, so an order has at most one job; it is
                    // attached only to the message whose Guid matches the job's MessageGuid.
                    if (StorageManager.Current.Jobs.TryGetValue(value.Guid, out job) && job.MessageGuid == message.Guid)
                    {
                        message.Job = job;
                    }
                }
                RaisePropertyChanged("CurrentOrder");
                // The four commands' predicates read Info, so after the order changes they must
                // re-query; the calls are queued on the application dispatcher.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var command in new[] { AppendCommentCommand, ComplaintCommand, CancelComplaintCommand, PayCommand })
                    {
                        ((RelayCommand)command).RaiseCanExecuteChanged();
                    }
                }));
            }
        }

        /// <summary>
        /// Null when there is no order or the order has no OrderInfo, which is why every CanExecute
        /// predicate checks it first.
        /// </summary>
        private OrderInfo Info => CurrentOrder?.OrderInfo;

        /// <summary>
        /// True from the start of Run until its continuation begins; FormalOrder and DownloadFile
        /// leave it unchanged.
        /// </summary>
        public bool IsExecuting
        {
            get { return isExecuting; }
            set { Set(ref isExecuting, value); }
        }

        /// <summary>
        /// Posting through the dispatcher lets task continuations call this from any thread.
        /// </summary>
        private static void Tell(string message)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => TJMessageBox.Show(MainWindow.Current, "提示", message)));
        }

        /// <summary>
        /// Runs a call off the UI thread; on success the list (and the detail, when open) is
        /// refreshed, on failure its message is shown.
        /// </summary>
        private void Run(Func<ApiResponse> call, bool fromDetail, Action<ApiResponse> done = null)
        {
            // Set before the task starts, so the busy state is visible while the call runs.
            IsExecuting = true;
            Task.Factory.StartNew(call).ContinueWith(t =>
            {
                // Cleared on both success and failure.
                IsExecuting = false;
                // On failure, neither the callback nor the refresh runs.
                if (!t.Result.Success)
                {
                    Tell(t.Result.Error.Message);
                    return;
                }
                // Receives the raw response; AcceptOrder casts it to read the typed result.
                done?.Invoke(t.Result);
                // Runs after the callback, so jobs started there exist before the list reloads.
                Refresh(fromDetail);
            });
        }

        /// <summary>
        /// fromDetail true closes the detail and refreshes through CloseDetailAndRefresh; false
        /// reloads only the list, on a separate task.
        /// </summary>
        private static void Refresh(bool fromDetail)
        {
            var orders = GlobalContext.Current.VM.OrderVM;
            if (fromDetail)
            {
                orders.CloseDetailAndRefresh();
            }
            else
            {
                Task.Factory.StartNew(orders.RefreshOrderList);
            }
            // The order count is refreshed in both cases.
            orders.RefreshOrderCount();
        }

        /// <summary>
        /// Only an explicit true counts; false or a null result, such as from a closed dialog, is
        /// taken as no.
        /// </summary>
        private static bool Confirm(string text) => TJMessageBox.ShowConfirm(MainWindow.Current, "确认", text) == true;

        /// <summary>
        /// The server call comes first; the local transfer is cancelled only once it succeeds.
        /// </summary>
        public void CancelUpload(Order order, bool fromDetail)
        {
            if (!Confirm("确定要取消上传吗？"))
            {
                return;
            }
            Job job;
            // If no job is running, job stays null.
            StorageManager.Current.Jobs.TryGetValue(order.Guid, out job);
            // Without a job, the order's SourceFileMessageKey identifies the upload being
            // cancelled.
            var messageGuid = job?.MessageGuid ?? order.SourceFileMessageKey;
            // job?.Cancel runs in the success callback, so a failed server call leaves the
            // transfer running.
            Run(() => OrderService.CancelUpload(messageGuid, order.Guid, GlobalContext.Current.BasicParam), fromDetail, r => job?.Cancel());
        }

        /// <summary>
        /// 退单: a 影楼 withdraws an order not yet accepted; a 工作室 sends it back with a reason.
        /// </summary>
        public void CancelOrder(Order order, bool fromDetail)
        {
            // A 影楼 only confirms; a 工作室 has to pick a reason instead.
            if (GlobalContext.Current.Customer.UserType == UserType.影楼)
            {
                if (Confirm("确定要撤销该订单吗？"))
                {
                    Run(() => OrderService.CancelOrder(order.Guid, GlobalContext.Current.BasicParam), fromDetail);
                }
                return;
            }
            // Null means no reason was chosen, and nothing is sent.
            var reason = RefuseOrderWindow.Show(MainWindow.Current);
            if (reason != null)
            {
                Run(() => OrderService.RefuseOrder(order.Guid, reason.Id, GlobalContext.Current.BasicParam), fromDetail);
            }
        }

        /// <summary>
        /// 确认预约: the 工作室 takes the order and its originals download into the order folder.
        /// </summary>
        public void AcceptOrder(Order order, bool fromDetail)
        {
            if (!Confirm("确定接单吗？接单后原片将自动下载"))
            {
                return;
            }
            // The download starts only after the accept call succeeds.
            Run(() => OrderService.AcceptOrder(order.Guid, GlobalContext.Current.BasicParam), fromDetail, r =>
            {
                // The response carries an AcceptOrderInfo with the file package and the message it
                // belongs to.
                var accepted = ((ApiResponse<Model.Api_Entites.AcceptOrderInfo>)r).Result;
                // The job is tied to that message's Guid and Title, so its progress shows on that
                // message in the chat.
                var job = new Job(accepted.FilePackage.ConvertToStorageFolder(), order.Name, order.Guid, accepted.Message.Guid, accepted.Message.Title, StorageType.Download);
                // Invoke makes the callback wait until RunJob has run on the UI thread, before
                // Refresh reloads the list.
                Application.Current.Dispatcher.Invoke(new Action(() => StorageManager.Current.RunJob(job)));
            });
        }

        /// <summary>
        /// 后期处理完成: the retouched folder uploads as a job to the message the order's results go to.
        /// </summary>
        public void FormalOrder(Order order, bool fromDetail)
        {
            // Fetches a fresh detail instead of using CurrentOrder, so this also works from a list
            // row where no detail is loaded.
            var detail = OrderService.GetOrderDetail(order.Guid, GlobalContext.Current.BasicParam);
            if (!detail.Success)
            {
                Tell(detail.Error.Message);
                return;
            }
            // Takes the latest file message from the 工作室 whose StatusId is 6; if there is none,
            // nothing is uploaded.
            var message = detail.Result.Chat.LastOrDefault(m => m.MessageType == MessageType.文件消息 && m.UserType == UserType.工作室 && m.StatusId == 6);
            if (message == null)
            {
                Tell("该订单当前没有待上传的完成件");
                return;
            }
            // A cancelled or empty selection ends here; when several folders come back, only the
            // first is used.
            var folders = FileDialogHelper.SelectFolder(MainWindow.Current);
            if (folders == null || folders.Count == 0)
            {
                return;
            }
            var folder = new VallevikFolder(folders[0]);
            // A folder with FileCount 0 is rejected before any job is created.
            if (folder.FileCount == 0)
            {
                Tell("所选文件夹中没有图片");
                return;
            }
            // The upload runs as a StorageManager job and is not awaited.
            StorageManager.Current.RunJob(new Job(folder, order.Name, order.Guid, message.Guid, message.Title, StorageType.Upload));
            // Refresh therefore runs while the upload is still in progress.
            Refresh(fromDetail);
        }

        /// <summary>
        /// Downloads a file message's folder under the order file root; the message then shows as present.
        /// </summary>
        public void DownloadFile(Order order, OrderChatMessage message)
        {
            // Both download commands can produce null; a notice is shown instead.
            if (message == null)
            {
                Tell("没有可下载的文件");
                return;
            }
            // The package lookup is a server call, so it runs on a task.
            Task.Factory.StartNew(() =>
            {
                var package = FileService.GetFilePackage(order.Guid, message.Guid, GlobalContext.Current.BasicParam);
                if (!package.Success)
                {
                    Tell(package.Error.Message);
                    return;
                }
                // The job is created and run on the UI thread, where the message's Job is bound.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var job = new Job(package.Result.ConvertToStorageFolder(), order.Name, order.Guid, message.Guid, message.Title, StorageType.Download);
                    // Setting Job links the message to the running transfer, the same way the
                    // CurrentOrder setter does.
                    message.Job = job;
                    StorageManager.Current.RunJob(job);
                }));
            });
        }

        /// <summary>
        /// 返修: the repair request window; the order list follows when it was sent.
        /// </summary>
        public void PostRequire(Order order, bool fromDetail)
        {
            // A dialog result of true means the repair was sent; any other result changes nothing.
            if (new PostRepairWindow(order.Guid, order.Name) { Owner = MainWindow.Current }.ShowDialog() == true)
            {
                Refresh(fromDetail);
            }
        }

        /// <summary>
        /// 确认完成, then the score and comment.
        /// </summary>
        public void CompleteOrder(Order order, bool fromDetail)
        {
            if (!Confirm("确认修图结果无误，完成订单吗？"))
            {
                return;
            }
            // Synchronous call; the comment step is offered only after the order is completed.
            var completed = OrderService.CompleteOrder(order.Guid, GlobalContext.Current.BasicParam);
            if (!completed.Success)
            {
                Tell(completed.Error.Message);
                return;
            }
            // Returns null when the user skips commenting; otherwise an object with score and
            // comment members.
            dynamic comment = CommentWindow.ShowConfirm();
            if (comment != null)
            {
                // Copied to typed locals before the lambda, so Run's closure captures plain
                // values, not the dynamic object.
                int score = comment.score;
                string text = comment.comment;
                Run(() => OrderService.CommentOrder(order.Guid, score, text, GlobalContext.Current.BasicParam), fromDetail);
                return;
            }
            // Without a comment, the completed order still triggers a refresh.
            Refresh(fromDetail);
        }

        private void AppendComment()
        {
            var text = AppendCommentWindow.Show();
            if (!string.IsNullOrEmpty(text))
            {
                // Always passes true, because this command lives in the detail view.
                Run(() => OrderService.AppendComment(CurrentOrder.Guid, text, GlobalContext.Current.BasicParam), true);
            }
        }

        private void Complain()
        {
            // Null means the complaint window was dismissed.
            var info = ComplaintWindow.Show(CurrentOrder.Guid, CurrentOrder.OrderTotal);
            if (info != null)
            {
                Run(() => PhotoGrapherService.SubmitComplaint(info, GlobalContext.Current.BasicParam), true);
            }
        }

        private void CancelComplaint()
        {
            if (Confirm("确定要撤销投诉吗？"))
            {
                Run(() => OrderService.CancelComplaint(CurrentOrder.Guid, GlobalContext.Current.BasicParam), true);
            }
        }

        /// <summary>
        /// A file message's photos in the file list, where they are previewed and marked for a repair.
        /// </summary>
        private void OpenMessage(OrderChatMessage message)
        {
            // Synchronous lookup; on failure the window does not open.
            var package = FileService.GetFilePackage(CurrentOrder.Guid, message.Guid, GlobalContext.Current.BasicParam);
            if (!package.Success)
            {
                Tell(package.Error.Message);
                return;
            }
            // Converts the package into local file entities of type 完成件 under the order file root,
            // using the package's savePath.
            var folder = Converter.FileModelConverter.ConvertFolderDtoToLocalEntity(true, package.Result, null, FileBusinessType.完成件,
                GlobalContext.Current.UserConfig.OrderFileRootPath, package.Result.savePath);
            // The last list's marks stay until here, so a repair sent after closing it carries them.
            GlobalContext.Current.VM.FileListVM.UnLoadCommand.Execute(null);
            // Only the folder's direct children are listed, titled with the message title.
            GlobalContext.Current.VM.FileListVM.Init(folder.ChildList, message.Title);
            // Opened modally, so this command returns only when the file list closes.
            new FileListWindow { Owner = MainWindow.Current }.ShowDialog();
        }
    }
}
