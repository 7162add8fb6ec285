/*
 * Serves as the bindable base for file and folder transfer tasks. It holds a task's name, path,
 * byte size, status, selection and business type, and each setter raises a change notification
 * under the property's name. Transfer behaviour is exposed through virtual methods that do nothing
 * here, so a derived task must override them to move any data. Progress and completion are
 * reported through settable callback properties, which this class only stores and never invokes.
 */
using System;
using Cloud;

namespace Vallevik.Model.FileModel
{
    /// <summary>
    /// 基础文件或者文件夹任务类
    /// </summary>
    public class BaseTaskInfo : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// 父文件夹
        /// </summary>
        public FolderTask Parent
        {
            // Only this class and its subclasses can assign Parent, so a task's place in a folder
            // tree is fixed by the task types themselves.
            get;
            protected set;
        }

        public Enums.FileType FileType { get; set; }

        private string name;
        /// <summary>
        /// 文件名称
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // The notification is raised on every assignment, even when the new name equals
                // the old one.
                RaisePropertyChanged("Name");
            }
        }

        private string fullPath;
        /// <summary>
        /// 文件路径
        /// </summary>
        public string FullPath
        {
            get { return fullPath; }
            set
            {
                fullPath = value;
                RaisePropertyChanged("FullPath");
            }
        }

        private long fileSize;
        /// <summary>
        /// 文件大小，以字节为计量单位
        /// </summary>
        public long FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                fileSize = value;
                RaisePropertyChanged("FileSize");
            }
        }

        private Enums.TaskStatus taskStatus;
        /// <summary>
        /// 任务状态
        /// </summary>
        public Enums.TaskStatus TaskStatus
        {
            get { return taskStatus; }
            set
            {
                taskStatus = value;
                RaisePropertyChanged("TaskStatus");
            }
        }

        /// <summary>
        /// InitCloud, CancelUpload and CancelDownload are empty, and Upload and Download return
        /// true without transferring anything; a caller gets real work only from an override.
        /// </summary>
        public virtual void InitCloud(string cloudName, string uploadToken, string domainName, Cloud.Enums.LoadEnum loadType) { }

        public virtual bool Upload()
        {
            return true;
        }
        public virtual bool Download(string saveFolderPath)
        {
            return true;
        }
        public virtual void CancelUpload()
        {
        }
        public virtual void CancelDownload()
        {
        }

        /// <summary>
        /// 指示上传进度信息
        /// </summary>
        public Action<double, long> OnUploadProcess { get; set; }

        /// <summary>
        /// 指示下载进度信息
        /// </summary>
        public Action<double, long> OnDownloadProcess { get; set; }

        public Action<FileTask> OnDownloadCompleted { get; set; }

        private bool isSelected;
        /// <summary>
        /// 是否已选中
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private Enums.FileBusinessType fileBusinessType;
        /// <summary>
        /// 上传时指定该文件的相关业务类型
        /// </summary>
        public Enums.FileBusinessType FileBusinessType
        {
            get { return fileBusinessType; }
            set
            {
                fileBusinessType = value;
                RaisePropertyChanged("FileBusinessType");
            }
        }
    }
}
