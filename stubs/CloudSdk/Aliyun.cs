// Stand-in for the Aliyun OSS SDK (Aliyun.OSS), which no registry here serves: only the members
// that 001_Cloud calls. Multipart uploads keep their parts under <root>/.uploads/oss/<uploadId> of
// the local object store (LocalObjectStore) until they are completed or aborted.
using Aliyun.OSS.Common;
using CloudSdk;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public string ErrorCode { get; }
        /// <summary>
        /// RequestId and HostId are made up here, whereas the SDK takes them from the server's
        /// error answer.
        /// </summary>
        public string RequestId { get; } = Guid.NewGuid().ToString("N");
        public string HostId { get; } = "127.0.0.1";

        public OssException(string errorCode, string message) : base(message) { ErrorCode = errorCode; }
    }
}

namespace Aliyun.OSS
{
    public class OssClient
    {
        public static OssClient TempOssClient { get; set; }

        /// <summary>Raised by a network client when a connection drops; a local store has no network to drop.</summary>
        public static event Action<string> NetworkInterruptEvent;

        /// <summary>
        /// The endpoint and keys are ignored and nothing is signed or sent, unlike the SDK's
        /// client, which addresses and signs every request with them.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
        }

        static string UploadPath(string uploadId)
        {
            var path = Path.Combine(LocalObjectStore.UploadFolder("oss"), uploadId);
            if (!Directory.Exists(path)) { throw new OssException("NoSuchUpload", "The specified upload does not exist."); }
            return path;
        }

        static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create()) return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("X2")));
        }

        public InitiateMultipartUploadResult InitiateMultipartUpload(InitiateMultipartUploadRequest request)
        {
            var uploadId = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(LocalObjectStore.UploadFolder("oss"), uploadId));
            return new InitiateMultipartUploadResult { UploadId = uploadId };
        }

        public IAsyncResult BeginUploadPart(UploadPartRequest request, AsyncCallback callback, object state)
        {
            var task = Task.Factory.StartNew(s =>
            {
                var data = new byte[request.PartSize];
                int read = 0, n;
                while (read < data.Length && (n = request.InputStream.Read(data, read, data.Length - read)) > 0) { read += n; }
                Array.Resize(ref data, read);
                File.WriteAllBytes(Path.Combine(UploadPath(request.UploadId), request.PartNumber.ToString()), data);
                return new UploadPartResult { ETag = Md5(data) };
            }, state);
            task.ContinueWith(t => callback?.Invoke(t));
            return task;
        }

        public UploadPartResult EndUploadPart(IAsyncResult asyncResult) => ((Task<UploadPartResult>)asyncResult).Result;

        public PartListing ListParts(ListPartsRequest request)
        {
            var parts = new DirectoryInfo(UploadPath(request.UploadId)).GetFiles()
                .Select(f => new Part { PartNumber = int.Parse(f.Name), ETag = Md5(File.ReadAllBytes(f.FullName)) })
                .OrderBy(p => p.PartNumber).ToList();
            return new PartListing { UploadId = request.UploadId, Parts = parts };
        }

        /// <summary>Joins the named parts, in order, into the object; a missing or changed part is refused.</summary>
        public void CompleteMultipartUpload(CompleteMultipartUploadRequest request)
        {
            // Parts are joined in the order given. Unlike OSS, nothing checks that part numbers
            // ascend or that every part but the last meets the minimum part size, and no result
            // object is returned.
            var folder = UploadPath(request.UploadId);
            var joined = Path.Combine(folder, "joined");
            using (var output = new FileStream(joined, FileMode.Create, FileAccess.Write))
            {
                foreach (var tag in request.PartETags)
                {
                    var partPath = Path.Combine(folder, tag.PartNumber.ToString());
                    var data = File.Exists(partPath) ? File.ReadAllBytes(partPath) : null;
                    if (data == null || Md5(data) != tag.ETag) { throw new OssException("InvalidPart", "Part " + tag.PartNumber + " is missing or changed."); }
                    output.Write(data, 0, data.Length);
                }
            }
            LocalObjectStore.Commit(joined, request.BucketName, request.Key);
            Directory.Delete(folder, true);
        }

        public void AbortMultipartUpload(AbortMultipartUploadRequest request)
        {
            Directory.Delete(UploadPath(request.UploadId), true);
        }

        public ObjectListing ListObjects(ListObjectsRequest request)
        {
            var rest = LocalObjectStore.List(request.BucketName, request.Prefix)
                .Where(o => string.CompareOrdinal(o.Key, request.Marker ?? string.Empty) > 0).ToList();
            var page = rest.Take(request.MaxKeys > 0 ? request.MaxKeys : 100).ToList();
            // NextMarker is set whenever the page is not empty, whereas OSS gives it only when the
            // listing is truncated.
            return new ObjectListing
            {
                ObjectSummaries = page.Select(o => new OssObjectSummary { Key = o.Key, Size = o.Value.Length, LastModified = o.Value.LastWriteTime }).ToList(),
                IsTruncated = rest.Count > page.Count,
                NextMarker = page.Count > 0 ? page[page.Count - 1].Key : null
            };
        }

        public void DeleteObject(string bucketName, string key)
        {
            LocalObjectStore.Delete(bucketName, key);
        }

        public void DeleteObjects(DeleteObjectsRequest request)
        {
            foreach (var key in request.Keys) { LocalObjectStore.Delete(request.BucketName, key); }
        }
    }

    public class ObjectRequest
    {
        public string BucketName { get; }
        public string Key { get; }
        public string UploadId { get; }

        public ObjectRequest(string bucketName, string key, string uploadId = null)
        {
            BucketName = bucketName;
            Key = key;
            UploadId = uploadId;
        }
    }

    public class InitiateMultipartUploadRequest : ObjectRequest
    {
        public InitiateMultipartUploadRequest(string bucketName, string key) : base(bucketName, key) { }
    }

    public class InitiateMultipartUploadResult
    {
        public string UploadId { get; set; }
    }

    public class UploadPartRequest : ObjectRequest
    {
        public UploadPartRequest(string bucketName, string key, string uploadId) : base(bucketName, key, uploadId) { }
        public Stream InputStream { get; set; }
        public long PartSize { get; set; }
        public int PartNumber { get; set; }
    }

    public class UploadPartResult
    {
        public string ETag { get; set; }
    }

    public class CompleteMultipartUploadRequest : ObjectRequest
    {
        public CompleteMultipartUploadRequest(string bucketName, string key, string uploadId) : base(bucketName, key, uploadId) { }
        public IList<PartETag> PartETags { get; } = new List<PartETag>();
    }

    public class ListPartsRequest : ObjectRequest
    {
        public ListPartsRequest(string bucketName, string key, string uploadId) : base(bucketName, key, uploadId) { }
    }

    public class AbortMultipartUploadRequest : ObjectRequest
    {
        public AbortMultipartUploadRequest(string bucketName, string key, string uploadId) : base(bucketName, key, uploadId) { }
    }

    public class PartETag
    {
        public PartETag(int partNumber, string eTag)
        {
            PartNumber = partNumber;
            ETag = eTag;
        }

        public int PartNumber { get; }
        public string ETag { get; }
    }

    public class Part
    {
        public int PartNumber { get; set; }
        public string ETag { get; set; }
        public PartETag PartETag => new PartETag(PartNumber, ETag);
    }

    public class PartListing
    {
        public string UploadId { get; set; }
        public IEnumerable<Part> Parts { get; set; }
    }

    public class ListObjectsRequest
    {
        public ListObjectsRequest(string bucketName) { BucketName = bucketName; }
        public string BucketName { get; }
        public string Marker { get; set; }
        public int MaxKeys { get; set; }
        public string Prefix { get; set; }
    }

    public class OssObjectSummary
    {
        public string Key { get; set; }
        public long Size { get; set; }
        public DateTime LastModified { get; set; }
    }

    public class ObjectListing
    {
        public IEnumerable<OssObjectSummary> ObjectSummaries { get; set; }
        public string NextMarker { get; set; }
        public bool IsTruncated { get; set; }
    }

    public class DeleteObjectsRequest
    {
        /// <summary>
        /// The quiet flag is dropped. In the SDK it decides whether the answer lists each deleted
        /// key, and this stub's DeleteObjects returns nothing.
        /// </summary>
        public DeleteObjectsRequest(string bucketName, IList<string> keys, bool quiet)
        {
            BucketName = bucketName;
            Keys = keys;
        }

        public string BucketName { get; }
        public IList<string> Keys { get; }
    }
}
