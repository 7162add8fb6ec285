/*
 * Base class for cloud storage providers. It declares virtual upload, listing, deletion and cancel
 * operations, and each provider overrides the ones it supports. It also supplies a shared HTTP
 * download path. Callers subscribe to the public Action fields to receive progress, success,
 * failure, retry and cancel notices. InitDownloadSetting creates a single HttpDownloader and
 * routes its events into those Actions. Download then joins GetUrl with the server file name and
 * hands the result to that downloader. The upload-side defaults do nothing or return false or
 * null, so all real upload behavior comes from the subclass.
 */
using Cloud.Helper;
using System;
using System.Collections.Generic;
using System.IO;

namespace Cloud
{
    public class CloudBase
    {
        public Action<double, long> OnUploadProcess;
        public Action<String> OnUploadFailure;
        public Action<string> OnUploadSuccess;
        public Action<string> OnAutoReUpload;
        public Action<double, long> OnDownloadProcess;
        public Action<string> OnDownloadFailure;
        public Action<string> OnDownloadSuccess;
        public Action<string> OnAutoReDownload;
        public Action<string> OnDownloadCancelled;
        /// <summary>
        /// Created only by InitDownloadSetting and null until then, which SetDownloadSetting and
        /// CancelDownload check for.
        /// </summary>
        Cloud.Helper.HttpDownloader downloader;
        public string CloudServiceName { get; set; }
        public bool IsAutoDelete { get; set; }
        public bool IsDeleteByDate { get; set; }

        public string CloudCode { get; protected set; }
        public string CloudName { get; protected set; }

        public CloudBase()
        {
            this.IsAutoDelete = false;
        }
        /// <summary>
        /// 账户配置
        /// </summary>
        /// <param name="param"></param>
        protected virtual void InitConfig(CloudInfo param)
        {

        }
        protected virtual void InitConfig(string uploadToken, string domainName)
        {

        }
        public virtual ResumeInfo GetUploadResumeOffset(string serverFileName)
        {
            return null;
        }

        /// <summary>
        /// A download resumes from the size of any existing local file. If the file is missing or
        /// its length cannot be read, the offset is 0.
        /// </summary>
        public virtual long GetDownloadResumeOffset(string localFileName)
        {
            if (File.Exists(localFileName))
            {
                try { return new FileInfo(localFileName).Length; } catch { }
            }
            return 0;
        }
        /// <summary>
        /// 上传监听
        /// </summary>
        protected virtual void InitUploadSetting()
        {

        }
        /// <summary>
        /// 下载监听
        /// </summary>
        protected virtual void InitDownloadSetting()
        {
            this.downloader = new HttpDownloader(null);
            // These handlers turn the downloader's events into calls on the public download
            // Actions.
            downloader.OnDownloadCompleted += downloader_OnDownloadCompleted;
            downloader.OnDownloadProgressChanged += downloader_OnDownloadProgressChanged;
            downloader.OnReDownload += Downloader_OnReDownload;
        }

        private void Downloader_OnReDownload(object sender, DownloadCompletedEventArgs e)
        {
            // TryCount from the event fills in the attempt number in the retry message.
            OnAutoReDownload?.Invoke(string.Format("正在进行第{0}次下载", e.TryCount));
        }

        void downloader_OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (this.OnDownloadProcess != null)
                OnDownloadProcess(e.ProgressPercentage, e.CurrentSize);
        }

        void downloader_OnDownloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            // Cancellation is checked first and returns early, so a cancelled download fires
            // neither OnDownloadFailure nor OnDownloadSuccess.
            if (e.Cancelled)
            {
                OnDownloadCancelled?.Invoke("下载已取消");
                return;
            }
            // A non-null Error means failure, and only its Message text is passed on.
            if (e.Error != null)
            {
                if (this.OnDownloadFailure != null)
                {
                    OnDownloadFailure(e.Error.Message);
                }
            }
            else
            {
                if (this.OnDownloadSuccess != null)
                {
                    OnDownloadSuccess("下载成功");
                }
            }
        }
        /// <summary>
        /// 上传方法
        /// </summary>
        /// <param name="serverFileName"></param>
        /// <param name="localFilePath"></param>
        /// <param name="resumeUpInfo"></param>
        /// <returns></returns>
        public virtual bool Upload(string serverFileName, string localFilePath, ResumeInfo resumeUpInfo)
        {
            // The default reports failure; providers that can upload override this.
            return false;
        }
        /// <summary>
        /// 生成资源服务器的Url地址
        /// </summary>
        /// <returns></returns>
        public virtual string GetUrl()
        {
            // Empty by default, which makes Download build a URL of "/" followed by the file name.
            return string.Empty;
        }
        /// <summary>
        /// 下载方法
        /// </summary>
        /// <param name="saveFileName"></param>
        public virtual bool Download(string serverFileName, string saveFolderPath, string saveFileName, long? totalSize)
        {
            var baseUrl = GetUrl();
            if (!baseUrl.EndsWith("/")) { baseUrl = $"{baseUrl}/"; }
            if (serverFileName.StartsWith("/")) { serverFileName = serverFileName.Substring(1); }
            string url = $"{baseUrl}{serverFileName}";
            // Relies on downloader having been created by InitDownloadSetting; the result is
            // whatever DownloadFile returns.
            return downloader.DownloadFile(url, saveFolderPath, saveFileName, totalSize);
        }
        /// <summary>
        /// 配置下载任务
        /// </summary>
        /// <param name="dwSetting"></param>
        public virtual void SetDownloadSetting(DownloadSetting dwSetting)
        {
            // Ignored when download support was never initialized.
            if (downloader != null)
                downloader.SetDownloadSetting(dwSetting);
        }
        /// <summary>
        /// 获取云端系统文件列表
        /// </summary>
        /// <returns></returns>
        public virtual IList<CloudFile> GetFileList(int num = 1000, string prefix = "")
        {
            return null;
        }
        /// <summary>
        /// 删除云端系统文件
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual ApiResponse DeleteFile(string key)
        {
            return null;
        }
        /// <summary>
        /// 批量删除云端系统文件
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public virtual ApiResponse DeleteFileList(string[] keys)
        {
            return null;
        }
        /// <summary>
        /// 取消上传
        /// </summary>
        public virtual void CancelUpload()
        {

        }
        /// <summary>
        /// 取消下载
        /// </summary>
        public virtual void CancelDownload()
        {
            // Does nothing when no downloader was created.
            if (downloader != null) { downloader.CancelDownload(); }
        }
    }

}
