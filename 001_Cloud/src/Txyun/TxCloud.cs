/*
 * Tencent COS provider built on TencentCos.Api's CosCloud. The constructor reads JSON settings. In
 * download-only mode it creates the client without callbacks and creates the base downloader. In
 * every other mode it creates the client with upload progress and retry callbacks that forward to
 * the public Actions. Upload sends 1 MB slices and ignores any resume info. Listing returns at
 * most 150 root entries. Deletion counts a few non-zero service codes as success.
 */
using Cloud.Helper;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;

using System.Collections.Generic;

using TencentCos.Api;

namespace Cloud.Txyun
{
    /// <summary>
    /// 腾讯云存储
    /// </summary>
    public class TxCloud : CloudBase
    {
        private TxParam txParam;
        private CosCloud cosCloud;

        public TxCloud(CloudInfo ci, Enums.LoadEnum loadEnum)
        {
            InitConfig(ci);
            //监听器初始化
            if (loadEnum == Enums.LoadEnum.LoadDwConfig)
            {
                // Download-only branch: no upload callbacks are passed, and this is the only
                // branch that creates the downloader.
                cosCloud = new CosCloud(txParam.AppId, txParam.SecretID, txParam.SecretKey, 60, null, null);
                InitDownloadSetting();
            }
            else
            {
                // Both LoadUpConfig and LoadAll land here; the downloader is not created in this
                // branch.
                cosCloud = new CosCloud(txParam.AppId, txParam.SecretID, txParam.SecretKey, 60,
                 (percentComplete, currentOffset) =>
                 {
                     if (this.OnUploadProcess != null)
                     {
                         OnUploadProcess(percentComplete, currentOffset);
                     }
                 },
                 (currentSize, retried) =>
                 {
                     if (OnAutoReUpload != null)
                     {
                         // retried is shown as received, and currentSize is converted from bytes
                         // to MB; for example, 3145728 becomes 3.
                         var message = string.Format("正在进行第{0}次重传，当前已上传{1}M", retried, Math.Round(currentSize * 1.0 / 1024 / 1024, 2));
                         OnAutoReUpload.Invoke(message);
                     }
                 });
            }
        }

        protected override void InitConfig(CloudInfo param)
        {
            // Sets CloudServiceName but not CloudCode or CloudName.
            this.CloudServiceName = param.CloudServiceName;
            txParam = JsonConvert.DeserializeObject<TxParam>(param.Content.ToString());
            this.IsAutoDelete = txParam.IsAutoDelete;
            base.InitConfig(param);
        }

        public override bool Upload(string serverFileName, string localFilePath, ResumeInfo resumeUpInfo)
        {
            // Slices are 1024 × 1024 bytes. resumeUpInfo is not used, so every call starts from
            // the beginning.
            JObject jobj = cosCloud.SliceUploadFile(txParam.BucketName, serverFileName, localFilePath, 1024 * 1024);
            // A code of 0 means success; any other code passes the service's message to
            // OnUploadFailure.
            bool flag = ((int)jobj["code"]) == 0;
            if (flag)
            {
                if (OnUploadSuccess != null)
                {
                    OnUploadSuccess("上传成功");
                }
            }
            else
            {
                if (OnUploadFailure != null)
                {
                    OnUploadFailure(jobj["message"].ToString());
                }
            }
            return flag;
        }

        public override void CancelUpload()
        {
            cosCloud.CancelUpload();
        }

        public override IList<CloudFile> GetFileList(int num = 150, string prefix = "")
        {
            // Requests are capped at 150 entries; for example, 500 becomes 150.
            num = num > 150 ? 150 : num;
            JObject jobj = cosCloud.GetFolderList(txParam.BucketName, "/", num, string.Empty, 1, TencentCos.Api.FolderPattern.FileOnly, prefix);
            // A non-zero code throws an exception carrying the service message.
            if (((int)jobj["code"]) != 0) { throw new Exception(jobj["message"].ToString()); }
            // Returns null rather than an empty list when filecount is 0.
            if (((int)jobj["data"]["filecount"]) > 0)
            {
                IList<CloudFile> clist = new List<CloudFile>();
                foreach (var item in jobj["data"]["infos"])
                {
                    // Only the name and the ctime-based PutTime are filled in; size, MIME type and
                    // hash stay at their defaults.
                    clist.Add(new CloudFile() { FileName = item["name"].ToString(), PutTime = UnixTimeHelper.FromUnixTime(Convert.ToInt64(item["ctime"]), false) });
                }
                return clist;
            }
            return null;
        }

        public override ApiResponse DeleteFileList(string[] keys)
        {
            // Deletes keys one by one and ignores each result; the method always returns null.
            foreach (var item in keys)
            {
                cosCloud.DeleteFile(txParam.BucketName, item);
            }
            return null;
        }

        public override ApiResponse DeleteFile(string key)
        {
            var rObj = cosCloud.DeleteFile(txParam.BucketName, key);
            var apiResObj = new ApiResponse() { Status = ApiResponse.ExecuteStatus.Success };
            var code = (int)rObj["code"];
            // Besides 0, codes -166 and -197 also count as success. Any other code marks Fail and
            // carries the service message.
            if (code != 0 && code != -166 && code != -197)
            {
                apiResObj.Status = ApiResponse.ExecuteStatus.Fail;
                apiResObj.Message = rObj["message"].ToString();
            }
            return apiResObj;
        }

        public override string GetUrl()
        {
            // The host is built from the bucket and AppId; for example, bucket "docs" with AppId
            // 12345 gives host "docs-12345" under file.myqcloud.com.
            return $"http://{txParam.BucketName}-{txParam.AppId}.file.myqcloud.com";
        }
    }

    public class TxParam : CloudParamBase
    {
        public int AppId { get; set; }

        public string SecretID { get; set; }

        public string SecretKey { get; set; }
    }
}
