/*
 * Uploads one local file to Qiniu on a long-running worker task, then registers it with the
 * backend as a photo and stores the returned id in File.PhotoId. Start, Pause and Resume each
 * begin a fresh Upload run. Stop sets a volatile flag and cancels the current cloud upload. Each
 * run asks the cloud client for the resume offset of File.Key and continues from there. Progress
 * is reported as the offset, the total and the bytes sent since the previous report. Only
 * finished, failed or throwing runs raise OnCompleted; runs stopped by the flag stay silent.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using Cloud;
using Vallevik.Core.Storage;
using Vallevik.Helper;
using Vallevik.Model.Api_Entites;
using Vallevik.Services;
using Vallevik.Storage.Qiniu;

namespace Vallevik.Storage
{
    /// <summary>
    /// Uploads one file to Qiniu on a worker thread, going on from where an earlier upload of the
    /// same key stopped, then registers it with the backend as a photo (File.PhotoId).
    /// </summary>
    public class QiniuUploader : IStorageTask
    {
        private CloudBase cloud;
        private volatile bool stopped;

        public event TaskCompletedHanlder OnCompleted;
        public event TaskProcessChangeHandler OnProcessChanged;

        public StorageFileInfo File { get; set; }

        public object Data { get; set; }

        public long Tag { get; set; }

        public void Start()
        {
            stopped = false;
            // Upload runs off the calling thread, so every event of this task is raised on a
            // worker thread.
            Task.Factory.StartNew(Upload, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Stops the upload and keeps its resume record; OnCompleted is not raised.
        /// </summary>
        public void Stop()
        {
            stopped = true;
            cloud?.CancelUpload();
        }

        public void Pause()
        {
            // Pausing is just stopping: the key and the cloud's resume record are kept, so Resume
            // continues from the saved offset.
            Stop();
        }

        public void Resume()
        {
            Start();
        }

        private void Upload()
        {
            try
            {
                var extension = Path.GetExtension(File.LocalPath);
                // The key is made only once, so a resumed or retried upload keeps the same key and
                // finds its resume record. An order file's key is made without the extension.
                if (string.IsNullOrEmpty(File.Key))
                {
                    File.Key = File.FileType == StorageFileType.Product ? QiniuFileKeyHelper.CreateProductKey(extension)
                        : File.FileType == StorageFileType.IdCard ? QiniuFileKeyHelper.CreateIdCardAKey(extension)
                        : File.FileType == StorageFileType.Logo ? QiniuFileKeyHelper.CreateLogoKey(extension)
                        : QiniuFileKeyHelper.CreateOrderKey();
                }
                // Reading Length throws if the local file is gone, and the catch below reports
                // that as a failure.
                long total = new FileInfo(File.LocalPath).Length;
                File.Size = total;
                string error = null;
                // A new client is made on every run. The token comes from TokenAccessor each time,
                // and the domain is null if no Qiniu info has been loaded yet.
                cloud = CloudFactory.CreateCloud(CloudConstcs.QINIU_CODE, QiniuTokenProvider.TokenAccessor(),
                    GlobalContext.Current.QiniuInfo?.Domain, Cloud.Enums.LoadEnum.LoadUpConfig);
                var resume = cloud.GetUploadResumeOffset(File.Key);
                // Starting from the resume offset makes the first delta count only this run's
                // bytes: resumed at 4 MB with a first callback at 5 MB, the delta is 1 MB.
                long reported = resume?.LastOffset ?? 0;
                cloud.OnUploadProcess = (percent, offset) =>
                {
                    OnProcessChanged?.Invoke(this, offset, total, offset - reported);
                    reported = offset;
                };
                cloud.OnUploadFailure = e => error = e;
                // A Stop that came in while the client was being set up ends the run before any
                // bytes are sent.
                if (stopped) { return; }
                if (!cloud.Upload(File.Key, File.LocalPath, resume))
                {
                    // A failed upload caused by Stop is not reported; any other failure uses the
                    // message captured by OnUploadFailure, or a default text.
                    if (!stopped) { Complete(false, error ?? "上传失败"); }
                    return;
                }

                // The content type and name fall back to the path's MIME mapping and file name
                // when the file info has none.
                var photo = FileService.CreatePhoto(new CreatePhoto
                {
                    key = File.Key,
                    size = total,
                    contentType = File.ContentType ?? MimeMapping.GetMimeMapping(File.LocalPath),
                    Name = File.Name ?? Path.GetFileName(File.LocalPath)
                }, GlobalContext.Current.BasicParam);
                if (!photo.Success)
                {
                    Complete(false, photo.Error.Message);
                    return;
                }
                File.PhotoId = photo.Result;
                Complete(true, null);
            }
            catch (Exception ex)
            {
                // Any exception, from the file, the token or the backend, becomes a failed
                // completion with its message.
                Complete(false, ex.Message);
            }
        }

        private void Complete(bool successfully, string error)
        {
            // ErrorMessage is set before the event so handlers see it, and a success clears it to
            // null.
            File.ErrorMessage = error;
            OnCompleted?.Invoke(this, successfully, error);
        }
    }
}
