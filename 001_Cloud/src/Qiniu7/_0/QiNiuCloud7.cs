/*
 * Qiniu provider built on the Qiniu SDK's resumable uploader. A constructor takes its settings
 * from one of three sources: JSON in a CloudInfo, a QiNiuParam7 object, or a ready upload token
 * and domain. It then calls InitDownloadSetting, InitUploadSetting or both, according to LoadEnum.
 * InitUploadSetting signs a one-hour token from the account keys when none was given. It also
 * creates a ResumeRecorder under ResumeUpDir/Qiniu in the application base directory, and a
 * ResumeUploader wired to the private callbacks. Upload clears the cancel flag, runs the SDK
 * upload and returns uploadStatus as last written by OnUploadCompleted.
 */
using Newtonsoft.Json;

using Qiniu.Common;
using Qiniu.Http;
using Qiniu.Storage;
using Qiniu.Storage.Model;
using Qiniu.Storage.Persistent;
using Qiniu.Util;

using System;
using System.IO;

namespace Cloud.Qiniu7._0
{
    public class QiNiuCloud7 : CloudBase
    {
        /// <summary>
        /// Built only when no upload token was supplied and one has to be signed from the keys.
        /// </summary>
        private PutPolicy putPolicy;

        private Mac mac;

        private UploadOptions uploadOptions;

        private ResumeRecorder resumeRecorder;

        private ResumeUploader resumeUploader;

        private QiNiuParam7 qiniuParam;

        /// <summary>
        /// Comes from the token constructor, or is generated in InitUploadSetting from the keys.
        /// </summary>
        private String uploadToken;

        /// <summary>
        /// Set only by the token constructor; GetUrl prefers it over qiniuParam.Url.
        /// </summary>
        private string domainName;
        /// <summary>
        /// Folder where the SDK keeps resume records, so an interrupted upload can continue later.
        /// </summary>
        private String recordPath;
        /// <summary>
        /// Written by OnUploadCompleted and returned by Upload.
        /// </summary>
        private Boolean uploadStatus;
        /// <summary>
        /// Read by the SDK through GetUploadCancelStatus; set by CancelUpload and cleared by
        /// Upload.
        /// </summary>
        private Boolean uploadCancelStatus;

        /// <summary>
        /// 七牛账户配置
        /// </summary>
        /// <param name="param"></param>
        protected override void InitConfig(CloudInfo param)
        {
            this.CloudCode = CloudConstcs.QINIU_CODE;
            this.CloudName = CloudConstcs.QINIU_NAME;
            // Content must be JSON of a QiNiuParam7. Init then defaults DeleteAfterDays and
            // configures the zone.
            qiniuParam = JsonConvert.DeserializeObject<QiNiuParam7>(param.Content.ToString());
            qiniuParam.Init();
            this.IsAutoDelete = qiniuParam.IsAutoDelete;
        }
        protected override void InitConfig(string uploadToken, string domainName)
        {
            this.CloudCode = CloudConstcs.QINIU_CODE;
            this.CloudName = CloudConstcs.QINIU_NAME;
            this.uploadToken = uploadToken;
            this.domainName = domainName;
        }
        public QiNiuCloud7(CloudInfo ci, Enums.LoadEnum loadEnum)
        {

            //初始化账户配置 
            InitConfig(ci);

            // Any value other than the two single modes, that is LoadAll, sets up both upload and
            // download.
            if (loadEnum == Enums.LoadEnum.LoadDwConfig)
            {
                InitDownloadSetting();
            }
            else if (loadEnum == Enums.LoadEnum.LoadUpConfig)
            {
                //初始化监听器
                InitUploadSetting();
            }
            else
            {
                InitDownloadSetting();
                InitUploadSetting();
            }

        }

        public QiNiuCloud7(CloudParamBase param, Enums.LoadEnum loadEnum)
        {
            this.CloudCode = CloudConstcs.QINIU_CODE;
            this.CloudName = CloudConstcs.QINIU_NAME;
            // param must be a QiNiuParam7. Unlike the JSON path, Init is not called here, so
            // DeleteAfterDays keeps whatever the caller set.
            qiniuParam = param as QiNiuParam7;
            this.IsAutoDelete = qiniuParam.IsAutoDelete;
            if (loadEnum == Enums.LoadEnum.LoadDwConfig)
            {
                InitDownloadSetting();
            }
            else if (loadEnum == Enums.LoadEnum.LoadUpConfig)
            {
                //初始化监听器
                InitUploadSetting();
            }
            else
            {
                InitDownloadSetting();
                InitUploadSetting();
            }


        }
        /// <summary>
        /// With a ready token, qiniuParam stays null. InitUploadSetting then skips key-based
        /// signing, and GetUrl relies on domainName.
        /// </summary>
        public QiNiuCloud7(string uploadToken, string domainName, Enums.LoadEnum loadEnum)
        {

            //初始化token  
            InitConfig(uploadToken, domainName);

            if (loadEnum == Enums.LoadEnum.LoadDwConfig)
            {
                InitDownloadSetting();
            }
            else if (loadEnum == Enums.LoadEnum.LoadUpConfig)
            {
                //初始化监听器
                InitUploadSetting();
            }
            else
            {
                InitDownloadSetting();
                InitUploadSetting();
            }
        }
        /// <summary>
        /// 上传监听器
        /// </summary>
        protected override void InitUploadSetting()
        {
            // A null or empty token triggers signing one from the account keys, which requires
            // qiniuParam.
            if (String.IsNullOrEmpty(uploadToken))
            {
                Config.ConfigZone(AutoZone.Query(qiniuParam.ACCESS_KEY, qiniuParam.BucketName));
                putPolicy = new PutPolicy();
                putPolicy.Scope = qiniuParam.BucketName;
                // The signed token is valid for 3600 seconds.
                putPolicy.SetExpires(3600);
                // Uploads made under this policy carry the DeleteAfterDays lifetime, which is 15
                // when Init applied its default.
                putPolicy.DeleteAfterDays = qiniuParam.DeleteAfterDays;
                //鉴权
                mac = new Mac(qiniuParam.ACCESS_KEY, qiniuParam.SECRET_KEY);
                uploadToken = Auth.createUploadToken(putPolicy, mac);
            }

            //当前目录下, 断点记录相关信息

            recordPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ResumeUpDir", "Qiniu");

            //构建UploadOptions对象
            uploadOptions = new UploadOptions(null, null, true,
                                OnUploadProgressChanged, OnReUpload, OnUploadCompleted,
                               GetUploadCancelStatus);
            //实例化Recorder对象
            resumeRecorder = new ResumeRecorder(recordPath);
            //实例化ResumeUploader
            resumeUploader = new ResumeUploader(resumeRecorder, uploadToken, uploadOptions);

            base.InitUploadSetting();
        }
        private void OnUploadProgressChanged(string key, double percent, long currentOffset)
        {
            if (OnUploadProcess != null)
            {
                // The SDK reports progress as a fraction; for example, 0.4567 becomes 45.67.
                OnUploadProcess(Math.Round(percent * 100, 2), currentOffset);
            }
        }
        private void OnReUpload(string key, double offset, int retried)
        {
            if (OnAutoReUpload != null)
            {
                // Adds 1 to retried for display, and converts the byte offset to MB; for example,
                // 5242880 becomes 5.
                var message = string.Format("正在进行第{0}次重传，当前已上传{1}M", retried + 1, Math.Round(offset / 1024 / 1024, 2));
                OnAutoReUpload.Invoke(message);
            }
        }
        private void OnUploadCompleted(string key, ResponseInfo respInfo, string response)
        {
            // Stored so that Upload can return it as its result.
            uploadStatus = respInfo.isOk();
            if (uploadStatus)
            {
                if (OnUploadSuccess != null) { OnUploadSuccess(response); }
            }
            else
            {
                if (OnUploadFailure != null) { OnUploadFailure(respInfo.Error); }
            }
        }

        /// <summary>
        /// 获得上一次上传的偏移记录
        /// </summary>
        /// <returns></returns>
        public override ResumeInfo GetUploadResumeOffset(string serverFileName)
        {
            // Looks up a saved record for this key in the record folder; null means there is
            // nothing to resume.
            ResumeRecord resumeRecord = resumeUploader.recoveryFromResumeRecord(serverFileName);
            if (resumeRecord == null) { return null; }
            // LastInfo keeps the SDK record itself, so Upload can pass it back unchanged.
            return new ResumeInfo() { LastInfo = resumeRecord, LastOffset = resumeRecord.Offset };
        }
        /// <summary>
        /// 上传方法
        /// </summary>
        /// <param name="serverFileName"></param>
        /// <param name="localFilePath"></param>
        /// <param name="resumeUpInfo"></param>
        /// <returns></returns>
        public override bool Upload(string serverFileName, string localFilePath, ResumeInfo resumeUpInfo)
        {
            // Reset so that a cancel left over from an earlier upload does not stop this one.
            uploadCancelStatus = false;
            // A null ResumeInfo starts a fresh upload. Otherwise LastInfo must be the ResumeRecord
            // from GetUploadResumeOffset.
            resumeUploader.uploadFile(localFilePath, serverFileName, resumeUpInfo == null ? null : (ResumeRecord)resumeUpInfo.LastInfo);
            return uploadStatus;
        }

        private Boolean GetUploadCancelStatus()
        {
            return uploadCancelStatus;
        }
        public override void CancelUpload()
        {
            // Cancellation is a flag read by the SDK through the cancel callback; Upload clears it.
            uploadCancelStatus = true;
        }
        public override String GetUrl()
        {
            String url = !String.IsNullOrEmpty(domainName) ? domainName : qiniuParam.Url;
            if (!url.StartsWith("http"))
            {
                return String.Format("http://{0}", url);
            }
            else
            {
                return url;
            }
        }
    }
    public class QiNiuParam7 : CloudParamBase
    {
        public String ACCESS_KEY { get; set; }

        public String SECRET_KEY { get; set; }

        public String Url { get; set; }

        public Zone Zone { get; set; }
        public override void Init()
        {
            // Defaults to 15 days only when no value was configured.
            if (!DeleteAfterDays.HasValue) { DeleteAfterDays = 15; }
            // Sets the zone found for these keys and bucket through the SDK's static Config, so
            // the setting applies across the whole SDK.
            Config.ConfigZone(AutoZone.Query(ACCESS_KEY, BucketName));
        }
    }
}
