/*
 * Backs the transfer window that lists upload and download jobs held by StorageManager. The
 * constructor binds straight to the storage's two job collections and keeps UploadCount,
 * DownloadCount and their sum TransmissionCount in step through CollectionChanged handlers, while
 * PanelIndex picks the visible panel. Cancelling an upload asks for confirmation, calls the server
 * on a background task and applies the answer on the UI thread. Cancelling a download only
 * confirms and cancels locally, and retry works the same way for both lists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using Vallevik.Storage;
using Vallevik.Services;
using Vallevik.View;
using Vallevik.CalbeFen;
using System.Threading.Tasks;
using Vallevik.Model;

namespace Vallevik.ViewModel
{
    public class TransmissionViewModel : ViewModelBase
    {
        #region 构造、属性

        private int panelIndex;
        public TransmissionViewModel()
        {
            // Jobs already in the lists (restored at login) are counted here, later ones as they
            // come.
            this.TransmissionCount = 0;

            this.UploadOrderList = StorageManager.Current.UploadJobs;
            this.DownloadOrderList = StorageManager.Current.DownloadJobs;

            this.DownloadOrderList.CollectionChanged += DownloadList_CollectionChanged;
            this.UploadOrderList.CollectionChanged += UploadList_CollectionChanged;
            // Both handlers ignore sender and arguments, so null is passed. With 2 downloads and 3
            // uploads the first call sets TransmissionCount to 2, since UploadCount is still 0,
            // and the second brings it to 5.
            DownloadList_CollectionChanged(null, null);
            UploadList_CollectionChanged(null, null);

            // Starts on panel 1; SetPanelIndexCommand switches panels from its command parameter.
            this.PanelIndex = 1;
            this.SetPanelIndexCommand = new RelayCommand<int>((i) =>
            {
                this.PanelIndex = i;
            });

            this.CancelUpCommand = new RelayCommand<Storage.Job>(CancelUp);
            this.CancelDwCommand = new RelayCommand<Storage.Job>(CancelDw);

            // Uploads and downloads retry through the same method.
            this.TryUpCommand = new RelayCommand<Storage.Job>(ReTry);
            this.TryDwCommand = new RelayCommand<Storage.Job>(ReTry);
        }

        private void DownloadList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The whole collection is recounted on every change, whatever the event arguments
            // hold, so adds, removes and resets all give the right figure.
            this.DownloadCount = this.DownloadOrderList.Count();

            this.TransmissionCount = DownloadCount + UploadCount;
        }

        private void UploadList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.UploadCount = this.UploadOrderList.Count();

            this.TransmissionCount = DownloadCount + UploadCount;
        }

        public ObservableCollection<Storage.Job> UploadOrderList { get; private set; }
        public ObservableCollection<Storage.Job> DownloadOrderList { get; private set; }

        public int PanelIndex
        {
            get { return panelIndex; }
            set
            {
                if (panelIndex != value)
                {
                    panelIndex = value;
                    this.RaisePropertyChanged("PanelIndex");
                }
            }
        }

        public ICommand CancelUpCommand { get; set; }
        public ICommand CancelDwCommand { get; set; }

        public ICommand TryUpCommand { get; set; }
        public ICommand TryDwCommand { get; set; }


        public ICommand SetPanelIndexCommand { get; set; }
        private int uploadCount;
        public int UploadCount
        {
            get { return uploadCount; }
            set
            {
                uploadCount = value;
                this.RaisePropertyChanged("UploadCount");
            }
        }
        private int downloadCount;
        public int DownloadCount
        {
            get { return downloadCount; }
            set
            {
                downloadCount = value;
                this.RaisePropertyChanged("DownloadCount");
            }
        }
        private int transmissionCount;
        public int TransmissionCount
        {
            get { return transmissionCount; }
            set
            {
                transmissionCount = value;
                this.RaisePropertyChanged("TransmissionCount");
            }
        }
        #endregion

        private void CancelUp(Storage.Job job)
        {
            // A cancel still waiting for the server is not sent again; IsCanceling is set before
            // the request and cleared when the answer arrives.
            if (job.IsCanceling)
                return;
            var flag = TJMessageBox.ShowConfirm(TransmissionWindow.Current, "确认", "确定要取消上传吗？", "");
            // Only an explicit false stops here; a dialog result without a value goes on to
            // cancel.
            if (flag.HasValue && !flag.Value)
                return;

            job.IsCanceling = true;
            // The server request runs on a background task, so the window is not blocked while it
            // waits.
            Task.Factory.StartNew<ApiResponse<string>>(() =>
                {
                    return OrderService.CancelUpload(job.MessageGuid, job.OrderGuid, GlobalContext.Current.BasicParam);
                })
            .ContinueWith(r =>
                {
                    // The continuation may run off the UI thread, so changes to the job and to the
                    // storage lists are posted to the dispatcher.
                    Application.Current.Dispatcher.BeginInvoke(new Action(()=>
                        {
                            // Cleared on both outcomes, so a failed cancel can be tried again.
                            job.IsCanceling = false;
                            if (r.Result.Success)
                            {
                                // Only after the server accepts is the job cancelled locally and
                                // dropped from storage.
                                job.Cancel();
                                StorageManager.Current.Remove(job);
                            }
                            else
                            {
                                // On failure the job stays in the list and shows the server's
                                // error text.
                                job.ErrorMessage = r.Result.Error.Message;
                            }
                        }));
                });
        }
        /// <summary>
        /// Download cancel makes no server call and has no IsCanceling guard; it keeps the same
        /// rule that only an explicit false aborts.
        /// </summary>
        private void CancelDw(Storage.Job job)
        {
            var flag = TJMessageBox.ShowConfirm(TransmissionWindow.Current, "确认", "确定要取消下载吗？", "");
            if (flag.HasValue && !flag.Value)
                return;
            job.Cancel();
        }

        private void ReTry(Storage.Job job)
        {
            job.ReTry();
        }
    }
}
