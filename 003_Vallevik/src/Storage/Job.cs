namespace Vallevik.Storage
{
    public enum StorageType
    {
        //上传任务
        Upload,

        //下载任务
        Download
    };

    /// <summary>
    /// These delegates report progress, per-file success, failure, speed and completion for a whole
    /// job.
    /// </summary>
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
}
