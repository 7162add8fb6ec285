/*
 * Tencent COS 4.0 provider built on QCloud.CosApi's CosCloud, with UpHost passed to the client.
 * Its settings come from JSON in a CloudInfo or from a TxParam object. Both constructors copy the
 * delete flags and split on LoadEnum the same way as the older provider. GetUploadResumeOffset
 * asks the service for the slice list and takes the last part's offset. It stores the whole
 * response as LastInfo, which Upload hands back to SliceUploadFile. Batch deletion is a single
 * MultiDeleteFile request whose XML reply is checked for an error element.
 */
using Cloud.Helper;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using QCloud.CosApi.Api;

using System;

using System.Collections.Generic;

using System.Xml.Linq;

namespace Cloud.Txyun4._0
{
    /// <summary>
    /// 腾讯云存储4.0
    /// </summary>
    public class TxCloud4 : CloudBase
    {
        private TxParam txParam;
        private CosCloud cosCloud;

        public TxCloud4(CloudInfo ci, Enums.LoadEnum loadEnum)
        {
            InitConfig(ci);
            //监听器初始化
            if (loadEnum == Enums.LoadEnum.LoadDwConfig)
            {
                // Download-only branch: no callbacks are passed, and this is the only branch that
                // creates the downloader.
                cosCloud = new CosCloud(txParam.UpHost, txParam.AppId, txParam.SecretID, txParam.SecretKey, 60, null, null);
                InitDownloadSetting();
            }
            else
            {
                // Upload and LoadAll modes: progress is forwarded unchanged, and retries are
                // reported as MB messages.
                cosCloud = new CosCloud(txParam.UpHost, txParam.AppId, txParam.SecretID, txParam.SecretKey, 60,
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
                         // Converts currentSize from bytes to MB; for example, 3145728 shows as 3.
                         var message = string.Format("正在进行第{0}次重传，当前已上传{1}M", retried, Math.Round(currentSize * 1.0 / 1024 / 1024, 2));
                         OnAutoReUpload.Invoke(message);
                     }
                 });
            }
        }

        public TxCloud4(CloudParamBase param, Enums.LoadEnum loadEnum)
        {
            this.CloudCode = CloudConstcs.TX4_CODE;
            this.CloudName = CloudConstcs.TX4_NAME;
            // param must be a Txyun4._0.TxParam; the older Txyun.TxParam is a different type.
            txParam = param as TxParam;
            this.IsAutoDelete = txParam.IsAutoDelete;
            // Unlike the Qiniu constructors, this also copies IsDeleteByDate.
            this.IsDeleteByDate = txParam.IsDeleteByDate;

            if (loadEnum == Enums.LoadEnum.LoadDwConfig)
            {
                cosCloud = new CosCloud(txParam.UpHost, txParam.AppId, txParam.SecretID, txParam.SecretKey, 60, null, null);
                InitDownloadSetting();
            }
            else
            {
                cosCloud = new CosCloud(txParam.UpHost, txParam.AppId, txParam.SecretID, txParam.SecretKey, 60,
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
                         var message = string.Format("正在进行第{0}次重传，当前已上传{1}M", retried, Math.Round(currentSize * 1.0 / 1024 / 1024, 2));
                         OnAutoReUpload.Invoke(message);
                     }
                 });
            }
        }

        protected override void InitConfig(CloudInfo param)
        {
            this.CloudCode = CloudConstcs.TX4_CODE;
            this.CloudName = CloudConstcs.TX4_NAME;
            // Content must be JSON of this namespace's TxParam.
            txParam = JsonConvert.DeserializeObject<TxParam>(param.Content.ToString());
            this.IsAutoDelete = txParam.IsAutoDelete;
            this.IsDeleteByDate = txParam.IsDeleteByDate;
            base.InitConfig(param);
        }

        public override ResumeInfo GetUploadResumeOffset(string serverFileName)
        {
            // Returns offset 0 and FileSize 0 when the code is non-zero, data is missing, there is
            // no session, or no parts are listed.
            var resumeInfo = new ResumeInfo();
            var jobj = (JObject)cosCloud.UploadSliceList(txParam.BucketName, serverFileName);
            if (((int)jobj["code"]) == 0 && jobj["data"] != null)
            {
                JToken data = jobj["data"];
                if (data["session"] != null)
                {
                    // Cast to JArray, so listparts is expected to be present whenever a session
                    // exists.
                    var jarr = (JArray)data["listparts"];

                    // A session with no part yet resumes from offset 0.
                    if (jarr.Count > 0)
                    {
                        // The last listed part gives the resume point; for example, parts at
                        // offsets 0, 1048576 and 2097152 yield 2097152.
                        var jo = jarr[jarr.Count - 1];
                        resumeInfo.LastOffset = (long)jo["offset"];
                    }
                }
            }
            // The whole response is kept, even on failure, so Upload can hand it to the SDK.
            resumeInfo.LastInfo = jobj;
            return resumeInfo;
        }

        public override bool Upload(string serverFileName, string localFilePath, ResumeInfo resumeUpInfo)
        {
            //上传文件
            var jobj = cosCloud.SliceUploadFile(txParam.BucketName, serverFileName, localFilePath, (JObject)resumeUpInfo.LastInfo);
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

        public override string GetUrl()
        {
            return $"http://{txParam.BucketName}-{txParam.AppId}.file.myqcloud.com";
        }

        public override IList<CloudFile> GetFileList(int num = 1000, string prefix = "")
        {
            // Capped at 1000; for example, 2000 becomes 1000. The value is sent as "num", and
            // prefix is added only when non-empty.
            num = num > 1000 ? 1000 : num;
            var dic = new Dictionary<String, String>();
            dic.Add("num", num.ToString());
            if (!String.IsNullOrEmpty(prefix))
            {
                dic.Add("prefix", prefix);
            }
            var jobj = cosCloud.GetFolderList(txParam.BucketName, "/", dic);
            if (((int)jobj["code"]) != 0) { throw new Exception(jobj["message"].ToString()); }
            // Returns null when infos is absent; an empty infos array gives an empty list.
            if (jobj["data"]["infos"] != null)
            {
                IList<CloudFile> clist = new List<CloudFile>();
                foreach (var item in jobj["data"]["infos"])
                {
                    // Only the name and the ctime-based PutTime are filled in.
                    clist.Add(new CloudFile() { FileName = item["name"].ToString(), PutTime = UnixTimeHelper.FromUnixTime(Convert.ToInt64(item["ctime"]), false), });
                }
                return clist;
            }
            return null;
        }

        public override ApiResponse DeleteFileList(string[] keys)
        {
            ApiResponse apiResObj = new ApiResponse() { Status = ApiResponse.ExecuteStatus.Success };
            // All keys go in one request, and the XML reply is then checked for an error element.
            XDocument ddr = cosCloud.MultiDeleteFile(txParam.BucketName, keys);
            // Only the first Err element's text becomes Message; without one, the status stays
            // Success.
            if (ddr.Element("DeleteResult").Element("Err") != null)
            {
                apiResObj.Status = ApiResponse.ExecuteStatus.Fail;
                apiResObj.Message = ddr.Element("DeleteResult").Element("Err").Value;
            }
            return apiResObj;
        }

        public override ApiResponse DeleteFile(string key)
        {
            var rObj = cosCloud.DeleteFile(txParam.BucketName, key);
            var apiResObj = new ApiResponse() { Status = ApiResponse.ExecuteStatus.Success };
            var code = (int)rObj["code"];
            // Besides 0, codes -166 and -197 also count as success; any other code marks Fail.
            if (code != 0 && code != -166 && code != -197)
            {
                apiResObj.Status = ApiResponse.ExecuteStatus.Fail;
                apiResObj.Message = rObj["message"].ToString();
            }
            return apiResObj;
        }

        public override void CancelUpload()
        {
            // Hands cancellation to the SDK client.
            cosCloud.CancelUpload();
        }
    }

    public class TxParam : CloudParamBase
    {
        public int AppId { get; set; }

        public string SecretID { get; set; }

        public string SecretKey { get; set; }
        /// <summary>
        /// 当参数不为空时接口使用外网访问
        /// 有效值:cos.ap-shenzhen.myqcloud.com/cos.ap-guangzhou.myqcloud.com/cos.ap-shanghai.myqcloud.com/cos.ap-hongkong.myqcloud.com/cos.ap-singapore.myqcloud.com/cos.ap-frankfurt.myqcloud.com/cos.na-siliconvalley.myqcloud.com/cos.na-toronto.myqcloud.com/file.myqidian.com/cos.on-premise
        /// </summary>
        public String UpHost { get; set; }

    }
}
