/*
 * Contract for one file transfer: CloudTasks names the kind of task, and an IStorageTask is
 * started, paused, resumed or stopped while reporting progress and completion through its events.
 */
using System;

namespace Vallevik.Storage
{
    public enum CloudTasks
    {
        /// <summary>
        /// 七牛文件上传
        /// </summary>
        QiniuUploader,

        /// <summary>
        /// 文件下载
        /// </summary>
        Downloader,

    }

    public interface IStorageTask
    {
        void Start();

        void Pause();
        /// <summary>
        /// 恢复操作
        /// </summary>
        void Resume();

        void Stop();


        event TaskCompletedHanlder OnCompleted;

        event TaskProcessChangeHandler OnProcessChanged;

        StorageFileInfo File { get; set; }

        /// <summary>
        /// 传输数据备用属性
        /// </summary>
        Object Data { get; set; }

        /// <summary>
        /// 标记传输任务位置
        /// </summary>
        long Tag { get; set; }
    }

    /// <summary>
    /// On failure, error carries the message; Job substitutes a default text when it is null.
    /// </summary>
    public delegate void TaskCompletedHanlder(IStorageTask sender, bool successfully, string error);

    /// <summary>
    /// Job treats uploadedBytes as the running total for the current file, not as the increment.
    /// </summary>
    public delegate void TaskProcessChangeHandler(IStorageTask sender, long uploadedBytes, long totalBytes, long newBytes);
}
