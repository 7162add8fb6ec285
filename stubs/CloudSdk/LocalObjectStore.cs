// Stand-in support: the local object store that replaces the Qiniu, Aliyun OSS and Tencent COS
// services. An object lives at <root>/<bucket>/<key>; unfinished uploads live under <root>/.uploads.
// The root comes from the environment variable VALLEVIK_CLOUD_ROOT, else a folder in the temp folder.
// The backend stand-in (stubs/VallevikServer) serves the same root for downloads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CloudSdk
{
    public static class LocalObjectStore
    {
        public static string Root =>
            Environment.GetEnvironmentVariable("VALLEVIK_CLOUD_ROOT") ?? Path.Combine(Path.GetTempPath(), "VallevikCloud");

        public static string ObjectPath(string bucket, string key) =>
            Path.Combine(Root, bucket, key.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));

        /// <summary>A folder for the unfinished uploads of one service, created when missing.</summary>
        public static string UploadFolder(string service)
        {
            var folder = Path.Combine(Root, ".uploads", service);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Hash(string text)
        {
            using (var sha = SHA1.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>Objects of a bucket whose key starts with the prefix, ordered by key.</summary>
        public static List<KeyValuePair<string, FileInfo>> List(string bucket, string prefix)
        {
            var folder = new DirectoryInfo(Path.Combine(Root, bucket));
            if (!folder.Exists) { return new List<KeyValuePair<string, FileInfo>>(); }
            return folder.GetFiles("*", SearchOption.AllDirectories)
                .Select(f => new KeyValuePair<string, FileInfo>(
                    f.FullName.Substring(folder.FullName.Length + 1).Replace(Path.DirectorySeparatorChar, '/'), f))
                .Where(f => f.Key.StartsWith(prefix ?? string.Empty, StringComparison.Ordinal))
                .OrderBy(f => f.Key, StringComparer.Ordinal).ToList();
        }

        public static bool Delete(string bucket, string key)
        {
            var path = ObjectPath(bucket, key);
            if (!File.Exists(path)) { return false; }
            File.Delete(path);
            return true;
        }

        /// <summary>
        /// Copies the local file into the part file from offset on, one slice at a time, calling
        /// afterSlice with the new offset; stops and returns false when cancelled says so.
        /// </summary>
        public static bool CopyInSlices(string localPath, string partPath, long offset, int sliceSize,
            Func<bool> cancelled, Action<long, long> afterSlice)
        {
            using (var source = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var target = new FileStream(partPath, FileMode.OpenOrCreate, FileAccess.Write))
            {
                target.SetLength(offset);
                target.Seek(offset, SeekOrigin.Begin);
                source.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[sliceSize];
                while (offset < source.Length)
                {
                    if (cancelled()) { return false; }
                    int read = source.Read(buffer, 0, buffer.Length);
                    target.Write(buffer, 0, read);
                    target.Flush();
                    offset += read;
                    afterSlice(offset, source.Length);
                }
            }
            return true;
        }

        /// <summary>Moves a finished part file into place as the object.</summary>
        public static void Commit(string partPath, string bucket, string key)
        {
            var path = ObjectPath(bucket, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (File.Exists(path)) { File.Delete(path); }
            File.Move(partPath, path);
        }
    }
}
