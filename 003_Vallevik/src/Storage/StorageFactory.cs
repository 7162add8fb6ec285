/*
 * Maps a task type to a new storage task: a Downloader for CloudTasks.Downloader, and a
 * QiniuUploader for any other value.
 */
namespace Vallevik.Storage
{
    public class StorageFactory
    {
        public static IStorageTask CreateTask(CloudTasks taskType)
        {
            if (taskType == CloudTasks.Downloader)
            {
                return new Downloader();
            }
            return new QiniuUploader();
        }
    }
}
