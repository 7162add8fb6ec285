// Stand-in for the Qiniu C# SDK (7.x), which no registry here serves: only the members that
// 001_Cloud calls. Uploads go to the local object store (LocalObjectStore) in 4 MB blocks, with a
// resume record per key, under the bucket named in the upload token's policy.
using CloudSdk;
using Newtonsoft.Json;
using Qiniu.Http;
using Qiniu.Storage.Model;
using Qiniu.Storage.Persistent;
using Qiniu.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Qiniu.Common
{
    public class Zone
    {
    }

    public static class AutoZone
    {
        /// <summary>
        /// Always answers a new empty Zone, whereas the Qiniu SDK asks Qiniu's servers which region
        /// holds the bucket.
        /// </summary>
        public static Zone Query(string accessKey, string bucket) => new Zone();
    }

    public static class Config
    {
        public static Zone ZONE { get; private set; }

        public static void ConfigZone(Zone zone) { ZONE = zone; }
    }
}

namespace Qiniu.Http
{
    public class ResponseInfo
    {
        public int StatusCode { get; set; }
        public string Error { get; set; }

        public bool isOk() => StatusCode == 200;
    }
}

namespace Qiniu.Util
{
    public class Mac
    {
        public string AccessKey { get; }
        public string SecretKey { get; }

        public Mac(string accessKey, string secretKey)
        {
            AccessKey = accessKey;
            SecretKey = secretKey;
        }
    }

    public static class Auth
    {
        /// <summary>accessKey:sign:policy, the policy as url-safe base64 JSON signed by HMAC-SHA1.</summary>
        public static string createUploadToken(Storage.PutPolicy putPolicy, Mac mac)
        {
            var policy = Base64(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(putPolicy)));
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(mac.SecretKey ?? string.Empty)))
            {
                return mac.AccessKey + ":" + Base64(hmac.ComputeHash(Encoding.UTF8.GetBytes(policy))) + ":" + policy;
            }
        }

        internal static Storage.PutPolicy ReadPolicy(string uploadToken)
        {
            var parts = (uploadToken ?? string.Empty).Split(':');
            if (parts.Length != 3) { return null; }
            var text = parts[2].Replace('-', '+').Replace('_', '/');
            text = text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=');
            return JsonConvert.DeserializeObject<Storage.PutPolicy>(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
        }

        static string Base64(byte[] data) => Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_');
    }
}

namespace Qiniu.Storage.Model
{
    public class ResumeRecord
    {
        public long Offset { get; set; }
    }
}

namespace Qiniu.Storage.Persistent
{
    /// <summary>Keeps one JSON resume record per key in a folder.</summary>
    public class ResumeRecorder
    {
        private readonly string folder;

        public ResumeRecorder(string folder) { this.folder = folder; }

        string PathOf(string key) => Path.Combine(folder, LocalObjectStore.Hash(key));

        internal ResumeRecord Get(string key) =>
            File.Exists(PathOf(key)) ? JsonConvert.DeserializeObject<ResumeRecord>(File.ReadAllText(PathOf(key))) : null;

        internal void Set(string key, ResumeRecord record)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(record));
        }

        internal void Delete(string key) { File.Delete(PathOf(key)); }
    }
}

namespace Qiniu.Storage
{
    public class PutPolicy
    {
        public string Scope { get; set; }
        public int? DeleteAfterDays { get; set; }
        public long Deadline { get; set; }

        public void SetExpires(int seconds)
        {
            Deadline = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + seconds;
        }
    }

    public class UploadOptions
    {
        internal readonly Action<string, double, long> Progress;
        internal readonly Action<string, ResponseInfo, string> Complete;
        internal readonly Func<bool> Cancelled;

        /// <summary>
        /// Only the progress, complete and cancelled callbacks are kept. The extra parameters, MIME
        /// type, CRC32 check and retry callback, which the Qiniu SDK uses, are ignored by this
        /// stub.
        /// </summary>
        public UploadOptions(Dictionary<string, string> extraParams, string mimeType, bool checkCrc32,
            Action<string, double, long> progress, Action<string, double, int> retry,
            Action<string, ResponseInfo, string> complete, Func<bool> cancelled)
        {
            Progress = progress;
            Complete = complete;
            Cancelled = cancelled;
        }
    }

    public class ResumeUploader
    {
        private const int BlockSize = 4 * 1024 * 1024;
        private readonly ResumeRecorder recorder;
        private readonly string uploadToken;
        private readonly UploadOptions options;

        public ResumeUploader(ResumeRecorder recorder, string uploadToken, UploadOptions options)
        {
            this.recorder = recorder;
            this.uploadToken = uploadToken;
            this.options = options;
        }

        public ResumeRecord recoveryFromResumeRecord(string key) => recorder.Get(key);

        /// <summary>Blocks until the file is stored, cancelled or refused; the complete callback always runs.</summary>
        public void uploadFile(string localPath, string key, ResumeRecord record)
        {
            try
            {
                var policy = Auth.ReadPolicy(uploadToken);
                if (policy == null || string.IsNullOrEmpty(policy.Scope))
                {
                    Finish(key, 401, "invalid upload token", null);
                    return;
                }
                if (policy.Deadline != 0 && policy.Deadline < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                {
                    Finish(key, 401, "expired upload token", null);
                    return;
                }
                // Only the bucket part of the scope is used. A scope of bucket:key does not
                // restrict the key here as it does at Qiniu, and DeleteAfterDays in the policy is
                // never acted on.
                var bucket = policy.Scope.Split(':')[0];
                var partPath = Path.Combine(LocalObjectStore.UploadFolder("qiniu"), LocalObjectStore.Hash(bucket + "/" + key));
                long offset = record?.Offset ?? 0;
                if (!File.Exists(partPath) || new FileInfo(partPath).Length != offset) { offset = 0; }

                bool done = LocalObjectStore.CopyInSlices(localPath, partPath, offset, BlockSize, options.Cancelled, (reached, size) =>
                {
                    recorder.Set(key, new ResumeRecord { Offset = reached });
                    options.Progress?.Invoke(key, reached * 1.0 / size, reached);
                });
                if (!done)
                {
                    Finish(key, -2, "cancelled", null);
                    return;
                }
                LocalObjectStore.Commit(partPath, bucket, key);
                recorder.Delete(key);
                Finish(key, 200, null, JsonConvert.SerializeObject(new { key, fsize = new FileInfo(localPath).Length, bucket }));
            }
            catch (Exception ex)
            {
                Finish(key, -1, ex.Message, null);
            }
        }

        void Finish(string key, int status, string error, string body)
        {
            options.Complete?.Invoke(key, new ResponseInfo { StatusCode = status, Error = error }, body);
        }
    }
}
