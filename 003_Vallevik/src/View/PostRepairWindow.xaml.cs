/*
 * Code-behind for a dialog that submits a repair request for an order. The confirm handler first
 * checks the description and the reference-image upload flag, and it asks for confirmation when no
 * files are chosen. It then calls OrderService.PostRepair on a background task. On success it
 * stores the returned chat message in Result, starts an upload Job for the selected folder if
 * there are files, and closes with DialogResult true. On failure it shows the error and leaves the
 * dialog open, while the cancel and close buttons end it with false.
 */
using System;
using System.Linq;
using Vallevik.ViewModel;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using Vallevik.CalbeFen;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using Vallevik.Model;
using Vallevik.Storage;
using CommonServiceLocator;
using Vallevik.Services;

namespace Vallevik.View
{
    /// <summary>
    /// PostRepairWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PostRepairWindow : BaseWindow
    {
        private string orderGuid;
        private string orderName;
        public static PostRepairWindow Current;

        public PostRepairWindow(string orderGuid, string orderName)
        {
            InitializeComponent();

            this.orderGuid = orderGuid;
            this.orderName = orderName;
            Current = this;
            // The view model comes from the DataContext created by InitializeComponent, so this
            // must follow that call; the confirm handler dereferences VM without a null check.
            VM = this.DataContext as PostRepairViewModel;

            folderViewer.Owner = MainWindow.Current;
        }

        private PostRepairViewModel VM;
        public OrderChatMessage Result { get; set; }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close(false);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close(false);
        }

        private void btn_confirm_Click(object sender, RoutedEventArgs e)
        {
            // IsExecuting blocks a second submission while a request is still running.
            if (VM.IsExecuting) return;
            var repairFiles = VM.Folder.GetAllFiles();

            if (string.IsNullOrEmpty(VM.RepairDescription.Trim()))
            {
                TJMessageBox.Show(this, "提示", "请输入返修说明");
                return;
            }
            if (!VM.CkpFileUploaded)
            {
                TJMessageBox.Show(this, "提示","请等待参考片上传完成");
                return;
            }
            if (repairFiles.Count ==0 )
            {
                var res = TJMessageBox.ShowConfirm(this, "提示", "您没有选择要返修的文件，是否继续提交返修？");
                // Only an explicit No aborts the submission; a null result lets it continue.
                if (res != null && !res.Value) return;
            }
            VM.IsExecuting = true;
            Task.Factory.StartNew(() =>
            {
                // Runs off the UI thread; whether any repair files were chosen is passed as a
                // boolean alongside the example photo ids.
                var res = OrderService.PostRepair(orderGuid, VM.RepairDescription, VM.ExamplePhotoList.Select(p => p.Id).ToList(),repairFiles.Count > 0, GlobalContext.Current.BasicParam, GlobalContext.Current.VM.FileListVM.GetRepairItems());
                VM.IsExecuting = false;
                if (res.Success)
                {
                    Result = res.Result;
                    // Starting the job, setting DialogResult and closing the window all touch the
                    // UI, so they are marshalled to the application dispatcher.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                        if (repairFiles.Count>0)
                        {
                            // The job ties the selected folder to the new message's Guid and
                            // Title, and it is attached to Result together with the description.
                            var job = new Job(VM.Folder, orderName, orderGuid, res.Result.Guid, res.Result.Title, StorageType.Upload);
                            Result.Job = job;
                            Result.Remark = VM.RepairDescription;
                            StorageManager.Current.RunJob(job);                            
                        }
                        this.DialogResult = true;
                        this.Close();
                    }));

                }
                else
                {
                    VM.IsExecuting = false;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                        TJMessageBox.Show(this, "提示", res.Error.Message);
                    }));

                }
            });
        }

        /// <summary>
        /// Shared by the cancel and close buttons so that the caller of ShowDialog receives false.
        /// </summary>
        private void Close(bool dialogResult)
        {
            this.DialogResult = dialogResult;
            this.Close();
        }


    }
}
