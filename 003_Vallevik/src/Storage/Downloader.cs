/*
 * Downloads one StorageFileInfo from its Url to its LocalPath with WebClient and reports through
 * two events. OnProcessChanged fires on each progress step with the bytes received, the total and
 * the bytes since the last report. OnCompleted reports success, or failure with a message. Each
 * Start creates a fresh client, and Stop cancels the running one. Pause and Resume are not
 * supported.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Vallevik.Core.Storage;

namespace Vallevik.Storage
{
    public class Downloader : IStorageTask
    {
        private WebClient downloadClient = null;
        private long preBytesReceived = 0;

        public event TaskCompletedHanlder OnCompleted;
        public event TaskProcessChangeHandler OnProcessChanged;

        /// <summary>
        /// 文件信息
        /// </summary>
        public StorageFileInfo File { get; set; }

        /// <summary>
        /// 下载的寄存器
        /// </summary>
        public long Tag { get; set; }
        /// <summary>
        /// 传递的数据
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// 暂停（不支持）
        /// </summary>
        public void Pause()
        {
            throw new NotSupportedException();
        }

        public void Resume()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 开始
        /// </summary>
        public void Start()
        {
            // Handlers are attached before DownloadFileAsync starts, so no event is missed. A
            // restart counts its bytes from 0 again.
            preBytesReceived = 0;
            downloadClient = new WebClient();
            downloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadClient_DownloadProgressChanged);
            downloadClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadClient_DownloadFileCompleted);
            // Errors raised synchronously here, such as a malformed Url or a failed folder
            // creation, are reported through OnCompleted with false instead of being thrown to the
            // caller.
            try
            {
                var folder = Path.GetDirectoryName(File.LocalPath);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                downloadClient.DownloadFileAsync(new Uri(this.File.Url), File.LocalPath);
            }
            catch (Exception ex)
            {
                downloadClient.Dispose();
                OnCompleted?.Invoke(this,false, ex.Message);
            }
        }

        private void DownloadClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The client of this run is done with, whatever its outcome.
            ((WebClient)sender).Dispose();
            // A cancelled run, such as one stopped by Stop, is only logged. OnCompleted is not
            // raised and File.ErrorMessage is left unchanged.
            if (e.Cancelled)
            {
                var logger = log4net.LogManager.GetLogger(this.GetType());
                logger.Info(string.Format("{0} Cancelled", this.File.Name));

                return;
            }
            if (e.Error != null)
            {
                Exception ex = e.Error;
                // Walks down to the innermost exception, so the message that is stored and
                // reported is the root cause rather than the outer wrapper.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                File.ErrorMessage = ex.Message;
                this.OnCompleted?.Invoke(this, false, ex.Message);
            }
            else
            {
                // A success clears any message left by an earlier failed run.
                File.ErrorMessage = null;
                OnCompleted?.Invoke(this, true, null);
            }
        }

        private void DownloadClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The third value is the increase since the previous event: reports at 4096 and then
            // 10240 bytes give 4096 and then 6144. WebClient gives TotalBytesToReceive as -1 when
            // the length is unknown.
            OnProcessChanged?.Invoke(this, e.BytesReceived, e.TotalBytesToReceive, e.BytesReceived - preBytesReceived);
            preBytesReceived = e.BytesReceived;
        }

        public void Stop()
        {
            // Before the first Start there is no client, so Stop does nothing.
            if (downloadClient != null)
            {
                downloadClient.CancelAsync();
            }
        }
    }
}
