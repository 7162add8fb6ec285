/*
 * Repair request state for PostRepairWindow. Picked reference photos go into ExamplePhotoList and
 * each one starts a cloud upload task at once. ckpUploadFlag holds the Tag of every upload still
 * running, under a lock, and CkpFileUploaded reports when it is empty. A successful upload stores
 * the returned PhotoId on the photo; a failed one removes the photo through DeleteCKP.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Vallevik.CalbeFen;
using Vallevik.Helper;
using Vallevik.Model;
using Vallevik.Storage;
using Vallevik.View;

namespace Vallevik.ViewModel
{
    /// <summary>
    /// The repair request of PostRepairWindow: the description, up to three reference photos
    /// uploaded as they are picked, and the files to redo.
    /// </summary>
    public class PostRepairViewModel : BaseViewModel
    {
        private bool isExecuting;
        /// <summary>
        /// Never null; the setter turns null into an empty string.
        /// </summary>
        private string repairDescription = string.Empty;
        /// <summary>
        /// Counter for photo Tags; the first photo gets 1, and numbers are never reused within an
        /// instance.
        /// </summary>
        private long ckpSeq;
        /// <summary>
        /// Keyed by photo Tag; only the keys matter. An entry is added when an upload starts and
        /// removed on completion or deletion.
        /// </summary>
        private readonly Dictionary<long, bool> ckpUploadFlag = new Dictionary<long, bool>();

        public PostRepairViewModel()
        {
            Folder = new VallevikFolder();
            ExamplePhotoList = new ObservableCollection<PhotoDto>();
            SelectCKPCommand = new RelayCommand(SelectCKP);
            DeleteCKPCommand = new RelayCommand<PhotoDto>(DeleteCKP);
        }

        public ICommand SelectCKPCommand { get; set; }

        public ICommand DeleteCKPCommand { get; set; }

        public VallevikFolder Folder { get; }

        public ObservableCollection<PhotoDto> ExamplePhotoList { get; }

        public bool IsExecuting
        {
            get { return isExecuting; }
            set { Set(ref isExecuting, value); }
        }

        public string RepairDescription
        {
            get { return repairDescription; }
            set { Set(ref repairDescription, value ?? string.Empty); }
        }

        /// <summary>
        /// No reference photo is still uploading.
        /// </summary>
        public bool CkpFileUploaded
        {
            // Counts are read under the same lock that the upload callbacks use.
            get { lock (ckpUploadFlag) return ckpUploadFlag.Count == 0; }
        }

        private void SelectCKP()
        {
            // A cancelled dialog, null or empty, ends here.
            var files = FileDialogHelper.SelectMultiFile(string.Empty, GlobalContext.Current.WebImgFilters, PostRepairWindow.Current, GlobalContext.MaxTryCompletedImageSize);
            if (files == null || files.Count == 0)
            {
                return;
            }
            // The whole selection is refused when it would go past three; with two photos already
            // there and two picked, 2 + 2 = 4, so none are added.
            if (files.Count + ExamplePhotoList.Count > 3)
            {
                TJMessageBox.Show(PostRepairWindow.Current, "提示", "最多只能选择3个参考片");
                return;
            }
            foreach (var file in files)
            {
                // Tag comes from ckpSeq and links the photo, its task and its flag entry.
                var photo = new PhotoDto { TempUrl = file, FileSize = new FileInfo(file).Length, Tag = ++ckpSeq };
                ExamplePhotoList.Add(photo);
                // One upload task per file, with the photo as Data so the completion handler can
                // find it.
                var task = StorageFactory.CreateTask(CloudTasks.QiniuUploader);
                task.Data = photo;
                task.File = new StorageFileInfo(Core.Storage.StorageFileType.Order) { LocalPath = file, TaskType = CloudTasks.QiniuUploader };
                task.Tag = photo.Tag;
                // Progress is a rounded percent; for example, 512 of 2048 bytes uploaded gives 25.
                task.OnProcessChanged += (sender, uploaded, total, added) => photo.CurrentProgress = Math.Round(uploaded * 100.0 / total, 0);
                task.OnCompleted += Task_OnCompleted;
                // Registered before Start, so CkpFileUploaded is false from the moment the upload
                // begins.
                lock (ckpUploadFlag) ckpUploadFlag[photo.Tag] = false;
                task.Start();
            }
        }

        private void Task_OnCompleted(IStorageTask sender, bool successfully, string error)
        {
            var photo = (PhotoDto)sender.Data;
            // Removed before the result is checked, so a failed upload also stops counting as
            // pending.
            lock (ckpUploadFlag) ckpUploadFlag.Remove(sender.Tag);
            if (successfully)
            {
                photo.CurrentProgress = 0;
                // On success, the server's PhotoId becomes the photo's Id, and the thumbnail shows
                // the local file.
                photo.Id = sender.File.PhotoId;
                photo.ThumbnailUrl = photo.TempUrl;
                return;
            }
            // A failed photo leaves the list; the removal is queued on the UI dispatcher because
            // it changes ExamplePhotoList.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => DeleteCKP(photo)));
        }

        private void DeleteCKP(PhotoDto photo)
        {
            // The delete command may pass null; that does nothing.
            if (photo == null)
            {
                return;
            }
            // Removing a Tag that is already gone is harmless, so delete and completion can happen
            // in either order.
            lock (ckpUploadFlag) ckpUploadFlag.Remove(photo.Tag);
            ExamplePhotoList.Remove(photo);
        }
    }
}
