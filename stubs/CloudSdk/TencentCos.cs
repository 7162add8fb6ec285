// Stand-in for the two Tencent COS SDKs that 001_Cloud uses (QCloud.CosApi for COS 4,
// TencentCos.Api for COS 3), which no registry here serves: only the members 001_Cloud calls,
// answering in the JSON and XML shapes that TxCloud4 and TxCloud read. Files go to the local
// object store (LocalObjectStore) in slices; a COS 4 upload keeps its session (the part file) so
// that it can go on after a cancel.
using CloudSdk;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CloudSdk
{
    /// <summary>What both COS stand-ins share: slice upload, folder listing and deletion.</summary>
    public abstract class CosStore
    {
        private readonly Action<double, long> progress;
        private volatile bool cancelled;

        protected CosStore(Action<double, long> progress) { this.progress = progress; }

        protected static JObject Answer(int code, string message, JToken data = null) =>
            new JObject { ["code"] = code, ["message"] = message, ["data"] = data ?? new JObject() };

        protected static string SessionPath(string bucket, string remotePath) =>
            Path.Combine(LocalObjectStore.UploadFolder("cos"), LocalObjectStore.Hash(bucket + "/" + remotePath.TrimStart('/')));

        protected JObject Upload(string bucket, string remotePath, string localPath, int sliceSize, long offset)
        {
            cancelled = false;
            try
            {
                var partPath = SessionPath(bucket, remotePath);
                if (!LocalObjectStore.CopyInSlices(localPath, partPath, offset, sliceSize, () => cancelled,
                    (reached, size) => progress?.Invoke(Math.Round(reached * 100.0 / size, 2), reached)))
                {
                    return Answer(-1, "upload cancelled");
                }
                LocalObjectStore.Commit(partPath, bucket, remotePath);
                return Answer(0, "SUCCESS", new JObject { ["resource_path"] = "/" + bucket + "/" + remotePath.TrimStart('/') });
            }
            catch (Exception ex)
            {
                return Answer(-1, ex.Message);
            }
        }

        protected static JArray Infos(string bucket, string prefix, int num) =>
            new JArray(LocalObjectStore.List(bucket, prefix).Take(num).Select(o => new JObject
            {
                ["name"] = o.Key,
                ["filesize"] = o.Value.Length,
                ["ctime"] = new DateTimeOffset(o.Value.LastWriteTimeUtc).ToUnixTimeSeconds()
            }));

        public JObject DeleteFile(string bucketName, string remotePath) =>
            LocalObjectStore.Delete(bucketName, remotePath) ? Answer(0, "SUCCESS") : Answer(-197, "file does not exist");

        public void CancelUpload() { cancelled = true; }
    }
}

namespace QCloud.CosApi.Api
{
    public class CosCloud : CosStore
    {
        private const int SliceSize = 1024 * 1024;

        public CosCloud(string upHost, int appId, string secretId, string secretKey, int timeOut,
            Action<double, long> progress, Action<long, int> retry) : base(progress)
        {
        }

        /// <summary>The unfinished session of a file, if any, with the offset of each slice it holds.</summary>
        public object UploadSliceList(string bucketName, string remotePath)
        {
            var partPath = SessionPath(bucketName, remotePath);
            if (!File.Exists(partPath)) { return Answer(0, "SUCCESS"); }
            long held = new FileInfo(partPath).Length / SliceSize * SliceSize;
            var parts = new JArray();
            for (long offset = 0; offset < held; offset += SliceSize)
            {
                parts.Add(new JObject { ["offset"] = offset, ["datalen"] = SliceSize });
            }
            return Answer(0, "SUCCESS", new JObject
            {
                ["session"] = Path.GetFileName(partPath),
                ["slice_size"] = SliceSize,
                ["offset"] = held,
                ["listparts"] = parts
            });
        }

        /// <summary>Goes on from the session in the list answer, or starts afresh without one.</summary>
        public JObject SliceUploadFile(string bucketName, string remotePath, string localPath, JObject sliceList)
        {
            var session = sliceList?["data"]?["session"];
            long offset = session == null ? 0 : (long)sliceList["data"]["offset"];
            return Upload(bucketName, remotePath, localPath, SliceSize, offset);
        }

        public JObject GetFolderList(string bucketName, string remotePath, Dictionary<string, string> parameters)
        {
            parameters.TryGetValue("prefix", out var prefix);
            int num = parameters.TryGetValue("num", out var text) ? int.Parse(text) : 1000;
            return Answer(0, "SUCCESS", new JObject { ["infos"] = Infos(bucketName, prefix, num) });
        }

        /// <summary>Deletes each key; a key that is not there is reported in an Err element.</summary>
        public XDocument MultiDeleteFile(string bucketName, string[] keys)
        {
            var result = new XElement("DeleteResult");
            foreach (var key in keys)
            {
                result.Add(LocalObjectStore.Delete(bucketName, key)
                    ? new XElement("Deleted", new XElement("Key", key))
                    : new XElement("Err", new XElement("Key", key), new XElement("Message", "NoSuchKey")));
            }
            return new XDocument(result);
        }
    }
}

namespace TencentCos.Api
{
    public enum FolderPattern
    {
        FileOnly,
        DirOnly,
        Both
    }

    public class CosCloud : CosStore
    {
        public CosCloud(int appId, string secretId, string secretKey, int timeOut,
            Action<double, long> progress, Action<long, int> retry) : base(progress)
        {
        }

        public JObject SliceUploadFile(string bucketName, string remotePath, string localPath, int sliceSize) =>
            Upload(bucketName, remotePath, localPath, sliceSize, 0);

        public JObject GetFolderList(string bucketName, string remotePath, int num, string context, int order,
            FolderPattern pattern, string prefix)
        {
            var infos = Infos(bucketName, prefix, num);
            return Answer(0, "SUCCESS", new JObject { ["filecount"] = infos.Count, ["infos"] = infos });
        }
    }
}
