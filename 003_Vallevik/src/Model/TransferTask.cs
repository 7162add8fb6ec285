/*
 * Runs one order's transfer as a single storage Job. The constructor flattens the given files and
 * folders into AllFileList, builds one StorageFileInfo per file and creates the job keyed by the
 * order's Guid. Job events then update this task's progress and speed, mirror them onto the linked
 * OrderFileMessage and forward success and fault to the settable callbacks. RunJob marks the order
 * and message as transferring before starting the job, and callbacks must be assigned before then
 * to receive events.
 */
using System;
using System.Collections.Generic;
using Vallevik.Storage;
using System.IO;
using System.ComponentModel;
using System.Windows;
using Vallevik.Model.Api_Entites;
using Vallevik.Model.FileModel;

namespace Vallevik.Model
{
    /// <summary>
    /// 传输文件任务
    /// </summary>
    public class TransferTask : NotifyObject
    {
        Storage.CloudTasks cloudTaskType;
        Job _job;
        public TransferTask(string title, Order order, OrderChatMessage orderChatMessage, IList<BaseTaskInfo> fileList, Storage.CloudTasks cloudTasksType = Storage.CloudTasks.QiniuUploader)
        {
            this.OrderTask = order;
            this.Title = title;
            this.cloudTaskType = cloudTasksType;
            if (orderChatMessage != null)
            {
                this.OrderChatMessage = orderChatMessage;
                this.OrderFileMessage = orderChatMessage.DataObject as OrderFileMessage;
            }

            this.BaseFileList = fileList;
            this.AllFileList = new List<FileTask>();

            foreach (var file in this.BaseFileList)
            {
                if (file is FileTask)
                {
                    this.AllFileList.Add(file as FileTask);
                }
                else
                {
                    // GetFiles appends every file below the folder to the list passed in and
                    // returns it, so nested folders and loose files end up in one flat list.
                    this.AllFileList = (file as FolderTask).GetFiles(SearchOption.AllDirectories, null, this.AllFileList);
                }
            }

            List<StorageFileInfo> fileInfo = new List<StorageFileInfo>();
            foreach (FileTask task in this.AllFileList)
            {
                // Each file becomes a storage entry named by its cloud name and local path; only
                // downloads also carry the file's Url.
                StorageFileInfo info = new StorageFileInfo(Core.Storage.StorageFileType.Null) { Name = task.CloudFileName, LocalPath = task.FullPath,TaskType=cloudTasksType};
                if (cloudTasksType == Storage.CloudTasks.Downloader)
                {
                    info.Url = task.Url;
                }
                fileInfo.Add(info);
            }

            _job = new Job(fileInfo) { Name = this.OrderTask.Name, Key = order.Guid };

            _job.OnJobOneFileSuccess += _job_OnJobOneFileSuccess;
            _job.OnJobSuccess += _job_OnJobSuccess;
            _job.OnJobFault += _job_OnJobFault;

            _job.OnJobSpeedChanged += _job_OnJobSpeedChanged;
            _job.OnJobProcessChanged += _job_OnJobProcessChanged;

            this.FileSize = _job.TotalBytes;

            // A download reports the package size from OrderFileMessage, so a download requires a
            // chat message whose DataObject is an OrderFileMessage.
            if (cloudTasksType == Storage.CloudTasks.Downloader) this.FileSize = this.OrderFileMessage.Size;
        }

        /// <summary>
        /// 订单任务
        /// </summary>
        public Order OrderTask { get; set; }

        /// <summary>
        /// 订单消息
        /// </summary>
        public OrderChatMessage OrderChatMessage { get; private set; }

        /// <summary>
        /// 订单文件消息
        /// </summary>
        public OrderFileMessage OrderFileMessage { get; private set; }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// 基础文件或者文件夹
        /// </summary>
        public IList<BaseTaskInfo> BaseFileList { get; private set; }

        public IList<FileTask> AllFileList { get; private set; }

        private long fileSize;
        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileSize
        {
            get { return fileSize; }
            set
            {
                Set(ref fileSize, value, "FileSize");
            }
        }

        private double currentProgress;
        /// <summary>
        /// 当前进度
        /// </summary>
        public double CurrentProgress
        {
            get { return currentProgress; }
            set
            {
                Set(ref currentProgress, value, "CurrentProgress");
            }
        }
        private double speed;
        /// <summary>
        /// 当前速度
        /// </summary>
        public double Speed
        {
            get { return speed; }
            set
            {
                Set(ref speed, value, "Speed");
            }
        }

        /// <summary>
        /// 正在取消上传
        /// </summary>
        public bool IsCanceling { get; set; }

        void _job_OnJobProcessChanged(Job sender, long uploadedBytes, long totalBytes)
        {
            // Progress is a percentage rounded to two places: 1,234 of 5,000 bytes gives 24.68.
            this.CurrentProgress = Math.Round((uploadedBytes * 1.0 / (totalBytes * 1.0)) * 100, 2);
            if (this.OrderFileMessage != null)
            {
                this.OrderFileMessage.CurrentProgress = this.CurrentProgress;
            }
        }

        void _job_OnJobSpeedChanged(Job sender, long speed)
        {
            this.Speed = speed;
            if (this.OrderFileMessage != null)
            {
                this.OrderFileMessage.Speed = this.Speed;
            }
        }

        /// <summary>
        /// Clearing InTransmission before calling OnJobFault means the message already shows as
        /// idle when the callback runs.
        /// </summary>
        void _job_OnJobFault(Job sender, string error)
        {
            if (this.OrderFileMessage != null)
            {
                this.OrderFileMessage.InTransmission = false;
            }

            if (this.OnJobFault != null)
            {
                this.OnJobFault(this, sender, error);
            }
        }

        void _job_OnJobSuccess(Job sender)
        {
            if (this.OrderFileMessage != null)
            {
                // Only downloads mark the package as present on disk; uploads just end the
                // transmission state.
                if (cloudTaskType == Storage.CloudTasks.Downloader)
                {
                    this.OrderFileMessage.IsExist = true;
                }

                this.OrderFileMessage.InTransmission = false;
            }
            if (this.OnJobSuccess != null)
            {
                this.OnJobSuccess(this, sender);
            }
        }

        void _job_OnJobOneFileSuccess(Job sender, IStorageTask task)
        {
            if (this.OnJobOnFileSuccess != null)
            {
                this.OnJobOnFileSuccess(this, sender, task);
            }
        }

        public Action<TransferTask, Job> OnJobSuccess { get; set; }

        public Action<TransferTask, Job, IStorageTask> OnJobOnFileSuccess { get; set; }

        public Action<TransferTask, Job, string> OnJobFault { get; set; }

        public Action<Job, long> OnSpeedChanged { get; set; }

        public Action<Job, long, long> OnProcessChanged { get; set; }

        /// <summary>
        /// Sets the message's transfer flag, the order's status (downloading or uploading) and an
        /// empty error message before starting, so the success and fault handlers act on that state
        /// when they clear it.
        /// </summary>
        public void RunJob()
        {
            if (this.OrderFileMessage != null)
            {
                this.OrderFileMessage.InTransmission = true;
            }
            this.OrderTask.TaskStatus = cloudTaskType == Storage.CloudTasks.Downloader ? Enums.TaskStatus.下载中 : Enums.TaskStatus.上传中;
            this.OrderTask.ErrorMsg = string.Empty;
            _job.Start();
        }

        /// <summary>
        /// Stop clears only the message's InTransmission flag; it makes no call on the job or the
        /// order.
        /// </summary>
        public void Stop()
        {
            if (this.OrderFileMessage != null)
            {
                this.OrderFileMessage.InTransmission = false;
            }
        }
    }
}
