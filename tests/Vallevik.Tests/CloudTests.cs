using Cloud;
using Cloud.Aliyun;
using Cloud.Helper;
using Newtonsoft.Json;
using Qiniu.Storage;
using Qiniu.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using static Cloud.Enums;

namespace Vallevik.Tests
{
    [Collection("server")]
    public class CloudTests
    {
        private readonly ServerFixture fixture;

        /// <summary>
        /// Unlike the other server tests, no UseAsClient call is made; each cloud is handed the
        /// fixture's address directly.
        /// </summary>
        public CloudTests(ServerFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// The upload token is scoped to the bucket and signed with a fixed Mac, which the local
        /// server accepts.
        /// </summary>
        static string Token(string bucket) => Auth.createUploadToken(new PutPolicy { Scope = bucket }, new Mac("ak", "sk"));

        CloudBase Qiniu(string bucket) =>
            CloudFactory.CreateCloud(CloudConstcs.QINIU_CODE, Token(bucket), "127.0.0.1:" + fixture.Port + "/" + bucket, LoadEnum.LoadAll);

        static CloudBase Aliyun(string bucket) => CloudFactory.Create(new CloudInfo
        {
            CloudServiceName = CloudConstcs.ALI_CODE,
            Content = JsonConvert.SerializeObject(new AliyunParam { BucketName = bucket, EndPoint = "local", AccessKeyId = "id", AccessKeySecret = "secret" })
        }, LoadEnum.LoadUpConfig);

        /// <summary>
        /// Only the path is made here; the Qiniu downloads below are given it before it exists.
        /// </summary>
        static string NewFolder() => Path.Combine(Path.GetTempPath(), "vallevik-dl-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void QiniuUploadThenDownloadGivesTheSameBytes()
        {
            var source = ServerFixture.NewFile(300000);
            var cloud = Qiniu("orders");
            // For a key never uploaded before, the resume info passed in is whatever
            // GetUploadResumeOffset gives for a fresh key.
            Assert.True(cloud.Upload("o1/a.jpg", source, cloud.GetUploadResumeOffset("o1/a.jpg")));

            var folder = NewFolder();
            Assert.True(cloud.Download("o1/a.jpg", folder, "a.jpg", null));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(folder, "a.jpg")));
        }

        [Fact]
        public void QiniuUploadCancelledMidwayResumesFromItsOffset()
        {
            var source = ServerFixture.NewFile(10 * 1024 * 1024);
            var cloud = Qiniu("resume");
            var offsets = new List<long>();
            // Cancels at the first progress report, which records the offset reached before
            // stopping.
            cloud.OnUploadProcess = (percent, offset) => { offsets.Add(offset); cloud.CancelUpload(); };
            Assert.False(cloud.Upload("big.bin", source, cloud.GetUploadResumeOffset("big.bin")));

            var resume = cloud.GetUploadResumeOffset("big.bin");
            // The first report came at 4 MiB, and the cancelled upload saved that offset for the
            // next attempt.
            Assert.Equal(4 * 1024 * 1024, resume.LastOffset);
            cloud.OnUploadProcess = (percent, offset) => offsets.Add(offset);
            Assert.True(cloud.Upload("big.bin", source, resume));
            // The first run recorded 4 MiB before cancelling, and the resumed run went on to 8 and
            // then 10 MiB, the file's end, so it did not restart from zero.
            Assert.Equal(new long[] { 4, 8, 10 }.Select(m => m * 1024 * 1024), offsets);
            // Once the upload completes, no resume info is left for the key.
            Assert.Null(cloud.GetUploadResumeOffset("big.bin"));

            var folder = NewFolder();
            Assert.True(cloud.Download("big.bin", folder, "big.bin", null));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(folder, "big.bin")));
        }

        [Fact]
        public void AliyunUploadsTwoFilesOnOneClientResumesACancelledOneListsAndDeletes()
        {
            var source = ServerFixture.NewFile(2500000);
            var cloud = Aliyun("ali");
            int stored = 0;
            cloud.OnUploadSuccess = message => stored++;
            Assert.True(cloud.Upload("x/one.bin", source, null));
            Assert.True(cloud.Upload("y/two.bin", ServerFixture.NewFile(10), null));
            // Two uploads through one client raise OnUploadSuccess twice.
            Assert.Equal(2, stored);

            // Cancelled after its first part, then resumed from the parts already sent.
            var photo = ServerFixture.NewFile(20 * 1024 * 1024, 7);
            cloud.OnUploadProcess = (percent, bytes) => cloud.CancelUpload();
            // Cancelled at the first progress report, so Upload answers false and leaves the parts
            // already sent.
            Assert.False(cloud.Upload("shoot/a.tif", photo, null));
            System.Threading.Thread.Sleep(500);
            var resume = cloud.GetUploadResumeOffset("shoot/a.tif");
            Assert.NotNull(resume);
            long first = -1;
            cloud.OnUploadProcess = (percent, bytes) => { if (first < 0) first = bytes; };
            Assert.True(cloud.Upload("shoot/a.tif", photo, resume));
            // The resumed run's first report is already past 1 MiB, so parts sent before the
            // cancel were not sent again.
            Assert.True(first > 1024 * 1024);
            // The cancelled attempt raised no success, so the count goes from 2 to 3 only with the
            // resumed upload.
            Assert.Equal(3, stored);
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(CloudSdk.LocalObjectStore.ObjectPath("ali", "shoot/a.tif")));

            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(CloudSdk.LocalObjectStore.ObjectPath("ali", "x/one.bin")));
            var listed = cloud.GetFileList(1, "x/");
            Assert.Equal("x/one.bin", Assert.Single(listed).FileName);
            // FileSize reports the stored length, 2,500,000 bytes.
            Assert.Equal(2500000, listed[0].FileSize);

            Assert.Equal(ApiResponse.ExecuteStatus.Success, cloud.DeleteFileList(new[] { "x/one.bin", "y/two.bin", "shoot/a.tif" }).Status);
            // After every object is deleted, listing the bucket gives null here, while the Tencent
            // 4 listing further on gives an empty list.
            Assert.Null(cloud.GetFileList(10, ""));
        }

        /// <summary>Runs an upload that must end, and answers what it answered.</summary>
        static bool Ends(Func<bool> upload)
        {
            // Run on a worker and waited on for 30 seconds, so a hung upload fails the test
            // instead of blocking the run.
            var run = Task.Run(upload);
            Assert.True(run.Wait(30000), "the upload never ends");
            return run.Result;
        }

        [Fact]
        public void AliyunUploadEndsForAnEmptyFileAResumeOfSentPartsAndALostUpload()
        {
            var cloud = Aliyun("oss");
            // A zero-length file must still complete and store an empty object.
            Assert.True(Ends(() => cloud.Upload("empty.jpg", ServerFixture.NewFile(0), null)));
            Assert.Empty(File.ReadAllBytes(CloudSdk.LocalObjectStore.ObjectPath("oss", "empty.jpg")));

            // Both parts reached the server, but the object was never assembled.
            var source = ServerFixture.NewFile(1500000, 3);
            // Builds the unfinished upload by hand with the OSS client: part 1 covers bytes 0 to
            // 1,048,575, and part 2 starts at 1,048,576 and reads the 451,424 bytes that remain of
            // the 1,500,000-byte file.
            var oss = new Aliyun.OSS.OssClient("local", "id", "secret");
            var uploadId = oss.InitiateMultipartUpload(new Aliyun.OSS.InitiateMultipartUploadRequest("oss", "sent.bin")).UploadId;
            for (int part = 1; part <= 2; part++)
            {
                using (var stream = File.OpenRead(source))
                {
                    stream.Seek((part - 1) * 1024 * 1024, SeekOrigin.Begin);
                    var request = new Aliyun.OSS.UploadPartRequest("oss", "sent.bin", uploadId) { InputStream = stream, PartSize = 1024 * 1024, PartNumber = part };
                    oss.EndUploadPart(oss.BeginUploadPart(request, null, null));
                }
            }
            // LastOffset equals the file length, so the upload only has to finish the saved
            // multipart upload from its sent parts.
            Assert.True(Ends(() => cloud.Upload("sent.bin", source, new ResumeInfo { LastInfo = uploadId, LastOffset = 1500000 })));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(CloudSdk.LocalObjectStore.ObjectPath("oss", "sent.bin")));

            // The server no longer holds the saved upload: its parts fail, and the next try starts anew.
            Assert.False(Ends(() => cloud.Upload("lost.bin", source, new ResumeInfo { LastInfo = "gone" })));
            // GetUploadResumeOffset is asked again after the failure, and the upload it resumes
            // then succeeds.
            Assert.True(Ends(() => cloud.Upload("lost.bin", source, cloud.GetUploadResumeOffset("lost.bin"))));
        }

        [Fact]
        public void TencentCos4UploadsListsAndDeletes()
        {
            var info = new CloudInfo
            {
                CloudServiceName = CloudConstcs.TX4_CODE,
                Content = JsonConvert.SerializeObject(new Cloud.Txyun4._0.TxParam { BucketName = "cos4", AppId = 1, SecretID = "id", SecretKey = "key" })
            };
            var cloud = CloudFactory.Create(info, LoadEnum.LoadAll);
            var source = ServerFixture.NewFile(1500000);
            // One source is stored under two keys in different prefixes, so the "p/" listing must
            // hold exactly one.
            Assert.True(cloud.Upload("p/a.bin", source, cloud.GetUploadResumeOffset("p/a.bin")));
            Assert.True(cloud.Upload("q/b.bin", source, cloud.GetUploadResumeOffset("q/b.bin")));

            Assert.Equal("p/a.bin", Assert.Single(cloud.GetFileList(10, "p/")).FileName);
            var result = cloud.DeleteFileList(new[] { "p/a.bin", "missing.bin" });
            // One missing key makes the whole batch report Fail, yet p/a.bin is still deleted,
            // since the bucket is empty after q/b.bin goes.
            Assert.Equal(ApiResponse.ExecuteStatus.Fail, result.Status);
            Assert.Equal(ApiResponse.ExecuteStatus.Success, cloud.DeleteFile("q/b.bin").Status);
            Assert.Empty(cloud.GetFileList(10, ""));
        }

        [Fact]
        public void TencentCosThroughTheFactoryNameUploadsListsAndDeletes()
        {
            var info = new CloudInfo
            {
                CloudServiceName = CloudConstcs.TX_CODE,
                Content = JsonConvert.SerializeObject(new Cloud.Txyun.TxParam { BucketName = "cos3", AppId = 1, SecretID = "id", SecretKey = "key" })
            };
            var cloud = CloudFactory.Create(info, LoadEnum.LoadAll);
            // TX_CODE must give the TxCloud type, not the Tencent 4.0 client.
            Assert.IsType<Cloud.Txyun.TxCloud>(cloud);
            Assert.True(cloud.Upload("a.bin", ServerFixture.NewFile(100), null));

            Assert.Equal("a.bin", Assert.Single(cloud.GetFileList()).FileName);
            cloud.DeleteFileList(new[] { "a.bin" });
            // The result of DeleteFileList is not checked; only the null listing afterwards shows
            // the deletion.
            Assert.Null(cloud.GetFileList());
        }

        [Fact]
        public void DownloadResumesFromAPartialFileAndCountsEveryChunk()
        {
            var data = File.ReadAllBytes(ServerFixture.NewFile(1000000, 7));
            var stored = CloudSdk.LocalObjectStore.ObjectPath("dl", "r.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(stored));
            File.WriteAllBytes(stored, data);
            var folder = NewFolder();
            Directory.CreateDirectory(folder);
            // The first 300,000 bytes of the real data act as an earlier, interrupted download, so
            // finishing it must append only the rest.
            File.WriteAllBytes(Path.Combine(folder, "r.bin"), data.Take(300000).ToArray());

            var cloud = Qiniu("dl");
            cloud.SetDownloadSetting(new DownloadSetting(64 * 1024, 1, 0));
            var progress = new List<Tuple<double, long>>();
            cloud.OnDownloadProcess = (percent, size) => progress.Add(Tuple.Create(percent, size));
            Assert.True(cloud.Download("r.bin", folder, "r.bin", null));

            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "r.bin")));
            // The first report is past 300,000 bytes, so the download carried on from the partial
            // file.
            Assert.True(progress[0].Item2 > 300000);
            // The report before the last gives 100 percent at the full 1,000,000 bytes, and the
            // last one again reports 100 percent.
            Assert.Equal(Tuple.Create(100.0, 1000000L), progress[progress.Count - 2]);
            Assert.Equal(100.0, progress.Last().Item1);
        }

        [Fact]
        public void DownloadFromAServerThatIgnoresRangesOrGivesNoSizeSavesTheWholeFile()
        {
            var data = File.ReadAllBytes(ServerFixture.NewFile(200000, 5));
            var port = ServiceLayerTests.FreePort();
            using (var listener = new HttpListener())
            {
                // Every GET gets the whole body with 200; HEAD tells the size of "full" only.
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        var head = context.Request.HttpMethod == "HEAD";
                        // HEAD gets 200 with a Content-Length only for paths ending in "full", and
                        // 204 with no length otherwise; every GET gets the whole body with 200,
                        // whatever Range it asked for.
                        context.Response.StatusCode = head && !context.Request.Url.AbsolutePath.EndsWith("full") ? 204 : 200;
                        if (context.Response.StatusCode == 200) { context.Response.ContentLength64 = data.Length; }
                        if (!head) { context.Response.OutputStream.Write(data, 0, data.Length); }
                        context.Response.Close();
                    }
                });
                var cloud = CloudFactory.CreateCloud(CloudConstcs.QINIU_CODE, Token("b"), "127.0.0.1:" + port + "/b", LoadEnum.LoadAll);
                cloud.SetDownloadSetting(new DownloadSetting(64 * 1024, 2, 0));
                var folder = NewFolder();
                Directory.CreateDirectory(folder);
                // A 50,000-byte prefix is left in place, so the client must notice that the server
                // ignored its range and write the full body rather than append it.
                File.WriteAllBytes(Path.Combine(folder, "full"), data.Take(50000).ToArray());

                Assert.True(cloud.Download("full", folder, "full", null));
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "full")));
                // Here HEAD gives no size, and the download must still save the whole body.
                Assert.True(cloud.Download("nosize", folder, "nosize", null));
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "nosize")));
            }
        }

        [Fact]
        public void CancelledDownloadIsReportedAsCancelled()
        {
            var stored = CloudSdk.LocalObjectStore.ObjectPath("dl", "c.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(stored));
            // Two million zero bytes, enough for several 64 KiB chunks, so the cancel lands before
            // the end.
            File.WriteAllBytes(stored, new byte[2000000]);
            var cloud = Qiniu("dl");
            cloud.SetDownloadSetting(new DownloadSetting(64 * 1024, 3, 0));
            var said = new List<string>();
            // Cancels at the first progress report; the same list collects both the cancelled and
            // the success messages, so it shows which one fired.
            cloud.OnDownloadProcess = (percent, size) => cloud.CancelDownload();
            cloud.OnDownloadCancelled = said.Add;
            cloud.OnDownloadSuccess = said.Add;

            Assert.False(cloud.Download("c.bin", NewFolder(), "c.bin", null));
            // Only the cancelled message arrives, and no success.
            Assert.Equal(new[] { "下载已取消" }, said);
        }

        [Fact]
        public void DeleteListHoldsOnlyFilesOlderThanTheGivenDays()
        {
            var files = new List<CloudFile>
            {
                new CloudFile { FileName = "old", PutTime = DateTime.Now.AddDays(-10) },
                new CloudFile { FileName = "new", PutTime = DateTime.Now.AddDays(-1) }
            };
            // With 7 days, the file from 10 days ago qualifies and the one from 1 day ago does
            // not.
            Assert.Equal(new[] { "old" }, CloudFile.GetDeleteList(files, 7));
            // When no file qualifies, the answer is null rather than an empty list.
            Assert.Null(CloudFile.GetDeleteList(new List<CloudFile> { new CloudFile { FileName = "new", PutTime = DateTime.Now } }, 7));
        }

        [Fact]
        public void FactoryReturnsNullForAnUnknownService()
        {
            Assert.Null(CloudFactory.Create(new CloudInfo { CloudServiceName = "dropbox" }, LoadEnum.LoadAll));
            // CreateCloud with the Aliyun code also gives null, while the same call with the Qiniu
            // code builds a cloud in the other tests.
            Assert.Null(CloudFactory.CreateCloud(CloudConstcs.ALI_CODE, "token", "domain", LoadEnum.LoadAll));
        }
    }
}
