using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Cloud;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Vallevik.Model.FileModel;

namespace Vallevik.ViewModel
{
    /// <summary>
    /// PreviewWindow: order photos one at a time, each downloaded (FileTask, through the cloud
    /// library) to its FullPath when absent,
    /// with the marks a user draws on it for a repair (tool, colour and thickness go to the
    /// window as messages).
    /// </summary>
    public class PreviewViewModel : BaseViewModel
    {
        private FileTask currentFile;
        private string currentPath;
        private double downloadProgress;
        private bool canEdit;

        public PreviewViewModel()
        {
            FileList = new ObservableCollection<FileTask>();
            NextCommand = new RelayCommand(() => Move(1));
            PreviousCommand = new RelayCommand(() => Move(-1));
            CloseCommand = new RelayCommand(() => Messenger.Default.Send<object>(null, "closePreview"));
            SetComponentModeCommand = new RelayCommand<string>(i => Messenger.Default.Send(int.Parse(i), "SetComponentMode"));
            SetColorCommand = new RelayCommand<string>(i => Messenger.Default.Send(int.Parse(i), "SetColor"));
            SetThicknessCommand = new RelayCommand<string>(i => Messenger.Default.Send(int.Parse(i), "SetThickness"));
        }

        public ObservableCollection<FileTask> FileList { get; }

        public ICommand NextCommand { get; set; }

        public ICommand PreviousCommand { get; set; }

        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// 0 move, 1 line, 2 ellipse, 3 text.
        /// </summary>
        public ICommand SetComponentModeCommand { get; set; }

        public ICommand SetColorCommand { get; set; }

        public ICommand SetThicknessCommand { get; set; }

        /// <summary>
        /// Marks may be drawn and saved (a repair); otherwise the photos are only shown.
        /// </summary>
        public bool CanEdit
        {
            get { return canEdit; }
            set { Set(ref canEdit, value); }
        }

        /// <summary>
        /// The local file of the current photo, once it is there.
        /// </summary>
        public string CurrentPath
        {
            get { return currentPath; }
            set { Set(ref currentPath, value); }
        }

        public double DownloadProgress
        {
            get { return downloadProgress; }
            set { Set(ref downloadProgress, value); }
        }

        public FileTask CurrentFile
        {
            get { return currentFile; }
            set
            {
                if (value == null || !Set(ref currentFile, value))
                {
                    return;
                }
                Messenger.Default.Send<object>(null, "clearInkCanvas");
                Messenger.Default.Send<object>(null, "initTransform");
                CurrentPath = null;
                if (File.Exists(value.FullPath))
                {
                    Show(value);
                    return;
                }
                Download(value);
            }
        }

        /// <summary>
        /// Fetches a photo from the cloud storage to its FullPath, then shows it if it is still
        /// the current one.
        /// </summary>
        private void Download(FileTask file)
        {
            file.InitCloud(CloudConstcs.QINIU_CODE, null, GlobalContext.Current.QiniuInfo?.Domain, Cloud.Enums.LoadEnum.LoadDwConfig);
            file.OnDownloadProcess = (percent, size) => DownloadProgress = percent;
            file.OnDownloadCompleted = task =>
            {
                DownloadProgress = 0;
                if (task.TaskStatus == Model.Enums.TaskStatus.下载完成 && currentFile == task)
                {
                    Show(task);
                }
            };
            Task.Factory.StartNew(() => file.Download());
        }

        private void Show(FileTask file)
        {
            CurrentPath = file.FullPath;
            Messenger.Default.Send<object>(null, "refreshPreview");
            if (file.ImageTag != null)
            {
                Messenger.Default.Send(file.ImageTag, "drawShaps");
            }
        }

        public void SetFileList(FileTask current, IList<FileTask> list, bool canEdit)
        {
            CanEdit = canEdit;
            FileList.Clear();
            foreach (var file in list)
            {
                FileList.Add(file);
            }
            currentFile = null;
            CurrentFile = current;
        }

        /// <summary>
        /// Keeps the marks on the current photo, which makes it one to repair.
        /// </summary>
        public void SaveImageEdit(ImageTag tag)
        {
            if (CurrentFile == null)
            {
                return;
            }
            CurrentFile.ImageTag = tag;
            Messenger.Default.Send<object>(null, "showSave");
        }

        private void Move(int step)
        {
            int index = FileList.IndexOf(CurrentFile) + step;
            if (index >= 0 && index < FileList.Count)
            {
                CurrentFile = FileList[index];
            }
        }
    }
}
