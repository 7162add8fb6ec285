/*
 * Lets the user pick and upload two images for a studio product photo: an original (type 1) and a
 * retouched one (type 2). The window then returns both ids through Photo. Clicking either grid
 * opens a file dialog and starts a storage task whose Tag carries the type. Progress and
 * completion callbacks arrive off the UI thread and are marshalled back to update the matching
 * image and busy flag. Each type keeps its own task and flag, so the two uploads can run side by
 * side. OK is accepted only once both ids are set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Vallevik.Helper;
using System.IO;
using Vallevik.Core.Storage;
using Vallevik.Storage;
using System.Windows.Threading;
using log4net;
using Vallevik.Model;

namespace Vallevik.View
{
    /// <summary>
    /// UpdateProductPhotoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateProductPhotoWindow : BaseWindow
    {
        /// <summary>
        /// Result handed back to the caller; its photo ids are filled in only by successful
        /// completions and are checked against 0 in BtnOk_Click.
        /// </summary>
        StudioProductPhoto photo;

        // 原始图是否正在上传
        private bool originalPhotoUploading = false;
        // 精修图是否正在上传
        private bool modifyPhotoUploading = false;

        /// <summary>
        /// Latest task for the original image, kept so that a new pick or closing the window can
        /// stop it; it is not cleared when the upload ends.
        /// </summary>
        private IStorageTask originalUploader = null;

        /// <summary>
        /// Same role for the retouched image.
        /// </summary>
        private IStorageTask modifyUploader = null;

        /// <summary>
        /// Holds both photo ids and, after OK, the retouched image's path as PhotoUrl.
        /// </summary>
        public StudioProductPhoto Photo
        {
            get
            {
                return photo;
            }
        }

        /// <summary>
        /// photoTypeName is used only as the title label text.
        /// </summary>
        public UpdateProductPhotoWindow(string photoTypeName)
        {
            InitializeComponent();
            photo = new StudioProductPhoto();
            txtTitle.Content = photoTypeName;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Uploads still running for the closed dialog are stopped.
            if (originalUploader != null) originalUploader.Stop();
            if (modifyUploader != null) modifyUploader.Stop();
            Close();
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void OriginalGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While an original upload runs, clicks on its grid are ignored; the flag is cleared
            // again in resetUploadingFlag, whether the upload succeeds or fails.
            if (originalPhotoUploading)
            {
                return;
            }

            chooseFileAndUpload(1);
        }

        private void ModifyGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(modifyPhotoUploading)  {
                return;
            }
            chooseFileAndUpload(2);
        }

        private void chooseFileAndUpload(int type)
        {
            string fileSelected = Helper.FileDialogHelper.SelectFile(string.Empty, GlobalContext.Current.ImgFilters, this, GlobalContext.MaxPhotoOrProductSize);

            // An empty or null path ends the call with no change to any state.
            if (string.IsNullOrEmpty(fileSelected))
            {
                return;
            }

            FileInfo fileInfo = null;
            // FileInfo can throw for a malformed path; the message is shown and no task is
            // created.
            try
            {
                fileInfo = new FileInfo(fileSelected);
            }
            catch (Exception ex)
            {
                txtError.Text = string.Format("{0},{1}", "文件读取出错", ex.Message);
                return;
            }

            // Clears an error left by an earlier attempt.
            txtError.Text = "";

            // Name is the bare file name and LocalPath the full path; the task type set here also
            // selects which task the factory creates below.
            StorageFileInfo storageFileInfo = new StorageFileInfo(StorageFileType.Product)
            {
                Name = fileInfo.Name,
                LocalPath = fileSelected,
                TaskType = CloudTasks.QiniuUploader
            };

            // Both callers pass 1 or 2, so one of the branches below always assigns this.
            IStorageTask uploader = null;
            

            if (type == 1) {

                //正在上传就先停掉这次上传
                if (originalUploader != null)
                {
                    originalUploader.Stop();
                }
                

                // The new task goes into the per-type field, so later picks and BtnClose_Click can
                // stop it, and into the local used for setup.
                originalUploader = uploader = StorageFactory.CreateTask(storageFileInfo.TaskType);

                // The image is made visible now so that its Text can show progress percentages.
                originalImage.Visibility = System.Windows.Visibility.Visible;

                originalPhotoUploading = true;

            } else if (type == 2) {

                if (modifyUploader != null)
                {
                    modifyUploader.Stop();
                }

                modifyUploader = uploader = StorageFactory.CreateTask(storageFileInfo.TaskType);

                modifyImage.Visibility = System.Windows.Visibility.Visible;

                modifyPhotoUploading = true;
            }

            uploader.File = storageFileInfo;
            uploader.Tag = type;//此时tag作为原始图or修改图的标记

            // Handlers are attached before Start, so events raised once the task runs reach them.
            uploader.OnCompleted += Task_OnCompleted;

            uploader.OnProcessChanged += Task_OnProcessChanged;

            //开始上传
            uploader.Start();
        }

        #region IStorageTask事件
        /// <summary>
        /// 上传任务进度发生改变后发生
        /// </summary>
        /// <param name="sender">上传任务的实例对象</param>
        /// <param name="uploadedBytes">已上传文件的大小，以字节为单位，包括resume已上传的部分</param>
        /// <param name="totalBytes">文件的总大小，以字节为单位</param>
        /// <param name="newBytes">增量部分的大小，以字节为单位</param>
        void Task_OnProcessChanged(IStorageTask sender, long uploadedBytes, long totalBytes, long newBytes)
        {
            //由于上传会起新的线程进行，而设置进度条的操作要在主线程，为了解决nocrossthread的问题，设置进度条的操作要用此方式
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Rounded to a whole number: 512 of 2048 bytes gives 0.25 * 100 = 25, shown as
                // "25%".
                string percent = string.Format("{0}%",Math.Round((uploadedBytes * 1.0d / totalBytes) * 100,0));

                // Tag picks the label, so the original and retouched uploads report their progress
                // separately.
                if (sender.Tag == 1)
                {
                    originalImage.Text = percent;
                }
                else if (sender.Tag == 2)
                {
                    modifyImage.Text = percent;
                }
            }));
        }

        /// <summary>
        /// 当上传任务完成之后回调，上传成功或失败都回调
        /// </summary>
        /// <param name="sender">上传任务的实例对象</param>
        /// <param name="successfully">是否上传成功</param>
        /// <param name="error">如果上传失败，描述原因</param>
        void Task_OnCompleted(IStorageTask sender, bool successfully, string error)
        {
            // BeginInvoke queues the UI work and returns at once, whereas the progress handler's
            // Invoke waits until its label is set.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // On failure the busy flag and progress text are reset so the grid can be clicked
                // again, and the photo id keeps any earlier value.
                if (!successfully)
                {
                    resetUploadingFlag(sender.Tag);
                    txtError.Text = string.Format("{0},{1}", "上传失败", error);
                    return;
                }

                if (sender.Tag == 1)
                {
                    // PhotoId is read from the task's File after success, and the local path
                    // becomes the preview source.
                    photo.OriginalPhotoId = sender.File.PhotoId;
                    originalImage.UrlSource = sender.File.LocalPath;
                }
                else if (sender.Tag == 2)
                {
                    photo.ModifyPhotoId = sender.File.PhotoId;
                    modifyImage.UrlSource = sender.File.LocalPath;
                }

                resetUploadingFlag(sender.Tag);
            }));
        }
        #endregion

        /// <summary>
        /// Takes the Tag value: 1 clears the original image's flag and text, 2 clears the retouched
        /// image's, and any other value changes nothing.
        /// </summary>
        private void resetUploadingFlag(long type)
        {
            if (type == 1)
            {
                originalPhotoUploading = false;
                originalImage.Text = "";
            }
            else if (type == 2)
            {
                modifyPhotoUploading = false;
                modifyImage.Text = "";
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // An id of 0 counts as not uploaded; the first missing image is the one reported.
            if (photo.OriginalPhotoId == 0)
            {
                txtError.Text = "请上传原始图";
                return;
            }

            if (photo.ModifyPhotoId == 0)
            {
                txtError.Text = "请上传精修图";
                return;
            }
            // This is the retouched image's source, which a successful upload set to its local
            // path.
            photo.PhotoUrl = modifyImage.UrlSource;
            // DialogResult true tells the ShowDialog caller that Photo is complete.
            DialogResult = true;
            Close();
        }
    }
}
