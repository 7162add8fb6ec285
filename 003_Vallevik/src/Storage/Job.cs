/*
 * Runs a transfer of several files. Start marks the job as running and hands Run to a long-running
 * task, which moves each unfinished file through a task from StorageFactory, one at a time, and
 * blocks until that file completes. Progress, speed, per-file success, fault and success events
 * are raised on that worker thread, and StatusId ends at 2, 3 or 4. For an upload with a message
 * guid, the folder is reported to FileService once every file is up. When a folder is set, the
 * folder is serialized in place of the file list, which is rebuilt from it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Vallevik.Model.Api_Entites;
using Vallevik.Services;

namespace Vallevik.Storage
{
    public enum StorageType
    {
        //上传任务
        Upload,

        //下载任务
        Download
    };

    public delegate void JobProcessChangeHandler(Job sender, long uploadedBytes, long totalBytes);

    /// <summary>
    /// 单文件上传成功事件
    /// </summary>
    public delegate void JobOneFileSuccessHandler(Job sender, IStorageTask task);

    /// <summary>
    /// 上传失败事件
    /// </summary>
    public delegate void JobFaultHanlder(Job sender, string error);

    public delegate void JobSpeedChangeHandler(Job sender, long speed);

    public delegate void JobSuccessHanlder(Job sender);

    /// <summary>
    /// A transfer of several files, one IStorageTask at a time: an order folder going up, or the
    /// files of an order message coming down. An upload job reports the folder to the backend
    /// once every file is up. StatusId: 0 waiting, 1 running, 2 finished, 3 failed, 4 cancelled.
    /// </summary>
    public class Job : ViewModelBase
    {
        private IStorageTask current;
        /// <summary>
        /// Written by Cancel on the caller's thread and polled by the worker, hence volatile.
        /// </summary>
        private volatile bool cancelled;
        private int statusId;
        private string errorMessage;
        private double progress;

        public event JobProcessChangeHandler OnJobProcessChanged;
        public event JobOneFileSuccessHandler OnJobOneFileSuccess;
        public event JobFaultHanlder OnJobFault;
        public event JobSpeedChangeHandler OnJobSpeedChanged;
        public event JobSuccessHanlder OnJobSuccess;

        public Job()
        {
        }

        public Job(List<StorageFileInfo> files)
        {
            Files = files;
            // One downloader file makes the whole job a download; an empty list gives an upload.
            Type = files.Any(f => f.TaskType == CloudTasks.Downloader) ? StorageType.Download : StorageType.Upload;
        }

        public Job(VallevikFolder folder, string orderName, string orderGuid, string messageGuid, string title, StorageType type)
        {
            Folder = folder;
            Files = folder.GetAllFiles();
            Name = orderName;
            Key = OrderGuid = orderGuid;
            MessageGuid = messageGuid;
            Title = title;
            Type = type;
        }

        public string Name { get; set; }

        public string Key { get; set; }

        public string OrderGuid { get; set; }

        public string MessageGuid { get; set; }

        public string Title { get; set; }

        public StorageType Type { get; set; }

        public VallevikFolder Folder { get; set; }

        /// <summary>
        /// The files of the job; a folder job's are those of its folder.
        /// </summary>
        public List<StorageFileInfo> Files { get; set; }

        /// <summary>
        /// Json.NET consults this method: with a Folder, Files is left out and rebuilt from the
        /// folder on load.
        /// </summary>
        public bool ShouldSerializeFiles() => Folder == null;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (Folder != null) { Files = Folder.GetAllFiles(); }
        }

        /// <summary>
        /// Recomputed on every read, so the corrected sizes of files already downloaded are picked
        /// up.
        /// </summary>
        [JsonIgnore]
        public long TotalBytes => Files.Sum(f => f.Size);

        [JsonIgnore]
        public bool IsCanceling { get; set; }

        public int StatusId
        {
            get { return statusId; }
            set { Set(ref statusId, value); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { Set(ref errorMessage, value); }
        }

        /// <summary>
        /// Percent of the bytes done.
        /// </summary>
        [JsonIgnore]
        public double Progress
        {
            get { return progress; }
            set { Set(ref progress, value); }
        }

        /// <summary>
        /// Runs the files not yet done on a worker thread.
        /// </summary>
        public void Start()
        {
            cancelled = false;
            ErrorMessage = null;
            // Start does not check the current status; ReTry is the guarded way in.
            StatusId = 1;
            Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
        }

        public void Cancel()
        {
            cancelled = true;
            StatusId = 4;
            current?.Stop();
        }

        public void ReTry()
        {
            // Only waiting, failed or cancelled jobs restart, and Run skips the files that are
            // already done.
            if (StatusId != 1 && StatusId != 2)
            {
                Start();
            }
        }

        /// <summary>
        /// An upload counts as done once it has a nonzero PhotoId; a download, once the local file
        /// exists with exactly Size bytes.
        /// </summary>
        private bool IsDone(StorageFileInfo file) =>
            Type == StorageType.Upload ? file.PhotoId != 0 : File.Exists(file.LocalPath) && new FileInfo(file.LocalPath).Length == file.Size;

        private void Run()
        {
            var watch = Stopwatch.StartNew();
            // With sizes 10, 20 and 30 and the first file done, done and lastBytes start at 10, so
            // the bytes already done never count towards the speed.
            long done = Files.Where(IsDone).Sum(f => f.Size), lastBytes = done;
            foreach (var file in Files.Where(f => !IsDone(f)).ToList())
            {
                var finished = new ManualResetEventSlim();
                string error = null;
                var task = StorageFactory.CreateTask(file.TaskType);
                task.File = file;
                // Read again for each file, after earlier downloads have corrected their sizes.
                long jobBytes = TotalBytes;
                task.OnProcessChanged += (sender, bytes, total, newBytes) =>
                {
                    long now = done + bytes;
                    // Example: with done at 10, a report of 5 bytes and jobBytes 60, now is 15 and
                    // Progress is 25. Max with 1 avoids dividing by zero for a job of 0 bytes.
                    Progress = Math.Round(now * 100.0 / Math.Max(jobBytes, 1), 2);
                    OnJobProcessChanged?.Invoke(this, now, jobBytes);
                    // Speed is reported at most once a second: 300000 new bytes over 1500 ms gives
                    // 200000 bytes per second, and then the window restarts.
                    if (watch.ElapsedMilliseconds >= 1000)
                    {
                        OnJobSpeedChanged?.Invoke(this, (now - lastBytes) * 1000 / watch.ElapsedMilliseconds);
                        lastBytes = now;
                        watch.Restart();
                    }
                };
                task.OnCompleted += (sender, successfully, message) =>
                {
                    // A failure without a message gets the default "传输失败", so the non-null error
                    // still marks it as failed.
                    error = successfully ? null : message ?? "传输失败";
                    finished.Set();
                };
                // Stored before the cancellation check, so a Cancel that arrives now can stop this
                // task.
                current = task;
                if (cancelled) { return; }
                task.Start();
                // Polls every 200 ms so a cancel is seen during a transfer; returning leaves
                // StatusId at the 4 that Cancel set and raises no event.
                while (!finished.Wait(200))
                {
                    if (cancelled) { return; }
                }
                if (error != null)
                {
                    Fail(error);
                    return;
                }
                // A download's size is replaced by the real file length, so done and IsDone agree
                // with the disk.
                if (Type == StorageType.Download) { file.Size = new FileInfo(file.LocalPath).Length; }
                done += file.Size;
                OnJobOneFileSuccess?.Invoke(this, task);
            }

            // Folder is used here, so it must be set whenever an upload job has a MessageGuid.
            if (Type == StorageType.Upload && MessageGuid != null)
            {
                var response = FileService.UploadComplete(new UploadCompleteInput
                {
                    MessageGuid = MessageGuid,
                    OrderGuid = OrderGuid,
                    folder = Folder.ConvertToOrderFileInput()
                }, GlobalContext.Current.BasicParam);
                if (!response.Success)
                {
                    Fail(response.Error.Message);
                    return;
                }
            }
            // Reached only after every file succeeded and, for a reported upload, the server
            // accepted the folder.
            Progress = 100;
            StatusId = 2;
            OnJobSuccess?.Invoke(this);
        }

        private void Fail(string error)
        {
            // The message is set before the status, so anyone watching StatusId already sees the
            // error.
            ErrorMessage = error;
            StatusId = 3;
            OnJobFault?.Invoke(this, error);
        }
    }
}
