/*
 * Runs uploads and downloads end to end against the test server, the way the program runs them.
 * Each test registers a fresh user, builds an order, and runs a Job or a single storage task to
 * its end by waiting on its events. It then checks the backend's view of the order, or compares
 * bytes in the local object store or the download folder. NewFolder and Run are shared helpers
 * that UserCenterTests also calls. Tests in the "server" collection share one fixture and the
 * process-wide GlobalContext, so the constructor resets the token and settings before each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Vallevik.Core.Storage;
using Vallevik.Model;
using Vallevik.Services;
using Vallevik.Storage;
using Vallevik.Storage.Qiniu;
using Xunit;
using static Vallevik.Model.Enums;

namespace Vallevik.Tests
{
    /// <summary>Uploads and downloads as the program runs them, against the backend and cloud stand-ins.</summary>
    [Collection("server")]
    public class TransferTests
    {
        private readonly ServerFixture fixture;
        /// <summary>
        /// A new phone per test instance, so each test registers its own user and its saved
        /// settings and jobs stay apart.
        /// </summary>
        private readonly string phone = BackendTests.NewPhone();

        public TransferTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            fixture.UseAsClient();
            // The new user's token becomes the global token that the later service calls and jobs
            // in the test run under.
            GlobalContext.Current.BasicParam.UserToken = BackendTests.Register(fixture, UserType.影楼, phone).UserToken;
            // Settings are stored per phone; the download test takes its OrderFileRootPath from
            // them.
            GlobalContext.Current.UserConfig = ConfigModel.Load(phone);
        }

        /// <summary>
        /// Builds a temporary order folder and returns its path. The first size becomes 0.jpg at
        /// the top level and each later size becomes i.jpg under 精修, with a notes.txt alongside.
        /// For sizes (3000, 4000) it makes 0.jpg of 3000 bytes and 精修/1.jpg of 4000 bytes; the
        /// tests expect a Job to count only those two.
        /// </summary>
        internal static string NewFolder(params int[] sizes)
        {
            var folder = Path.Combine(Path.GetTempPath(), "vallevik-order-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "精修"));
            for (int i = 0; i < sizes.Length; i++)
            {
                // For index 0 the middle segment is empty, so the file lands directly in the
                // folder.
                File.Copy(ServerFixture.NewFile(sizes[i], i), Path.Combine(folder, i == 0 ? "" : "精修", i + ".jpg"));
            }
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a photo");
            return folder;
        }

        /// <summary>
        /// Starts a job and blocks up to 60 seconds for its success or fault event. It returns true
        /// only when the wait ended in time and StatusId is 2, the status a successful job ends in;
        /// a fault or a timeout gives false.
        /// </summary>
        internal static bool Run(Job job)
        {
            var ended = new ManualResetEventSlim();
            // The handlers are attached before Start so a job that ends at once still wakes the
            // wait.
            job.OnJobSuccess += j => ended.Set();
            job.OnJobFault += (j, e) => ended.Set();
            job.Start();
            return ended.Wait(60000) && job.StatusId == 2;
        }

        /// <summary>
        /// Registers a studio user, names it, and opens an order from the current global user to
        /// that studio.
        /// </summary>
        Model.Api_Entites.OrderCreateResult NewOrder()
        {
            var studio = BackendTests.Register(fixture, UserType.工作室, BackendTests.NewPhone());
            PhotoStudioService.UpdateStudioInfo(new Model.Api_Entites.UpdateUserInfo { name = "传输工作室" }, studio);
            // The studio id is its info Code minus 100000; a code of "100042" gives 42.
            var studioId = long.Parse(PhotoStudioService.GetPhotoStudioInfo(studio).Result.Code) - 100000;
            return BackendTests.NewOrder(GlobalContext.Current.BasicParam, studioId, "传输订单").Result;
        }

        [Fact]
        public void SinglePhotoUploadEndsWithAPhotoId()
        {
            var source = ServerFixture.NewFile(5000);
            var task = StorageFactory.CreateTask(CloudTasks.QiniuUploader);
            task.File = new StorageFileInfo(StorageFileType.Product) { LocalPath = source, TaskType = CloudTasks.QiniuUploader };
            var ended = new ManualResetEventSlim();
            bool ok = false;
            long reached = 0;
            // Keeps only the last uploaded count, which must reach the full 5000 bytes.
            task.OnProcessChanged += (sender, uploaded, total, added) => reached = uploaded;
            // ok is written before the event is set, so it is final once the wait returns.
            task.OnCompleted += (sender, successfully, error) => { ok = successfully; ended.Set(); };
            task.Start();

            Assert.True(ended.Wait(30000));
            Assert.True(ok, task.File.ErrorMessage);
            Assert.NotEqual(0, task.File.PhotoId);
            Assert.Equal(5000, reached);
            // The Product file type shows up as the key prefix.
            Assert.StartsWith("Product-", task.File.Key);
            // The stored object, found by the backend's bucket and the task's key, must match the
            // source byte for byte.
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(CloudSdk.LocalObjectStore.ObjectPath(VallevikServer.BackendServer.Bucket, task.File.Key)));
        }

        [Fact]
        public void FolderUploadJobReportsTheFilesAndTheOrderShowsThem()
        {
            var order = NewOrder();
            var job = new Job(new VallevikFolder(NewFolder(3000, 4000)), "传输订单", order.OrderGuid, order.Message.Guid, order.Message.Title, StorageType.Upload);
            // The notes.txt file is not counted, only the two photos.
            Assert.Equal(2, job.Files.Count);
            Assert.True(Run(job), job.ErrorMessage);
            Assert.Equal(100, job.Progress);

            var detail = OrderService.GetOrderDetail(order.OrderGuid, GlobalContext.Current.BasicParam).Result;
            var message = detail.Chat.Single(m => m.Guid == order.Message.Guid);
            // Convert fills DataObject from the chat message before it is read as file data.
            message.Convert();
            var data = (OrderFileMessage)message.DataObject;
            Assert.Equal(2, data.FileCount);
            // 3000 + 4000 bytes.
            Assert.Equal(7000, data.Size);
            // Searching "传输" finds the single order titled "传输订单" and checks its status.
            Assert.Equal(OrderStatus.服务中, OrderService.SearchOrder(null, "传输", "", "", 0, 10, GlobalContext.Current.BasicParam).Result.Items.Single().OrderStatus);
        }

        [Fact]
        public void DownloadJobFetchesTheFilesOfAMessageToTheOrderFolder()
        {
            var order = NewOrder();
            var folder = NewFolder(3000, 4000, 5000);
            // Uploads three files first: 0.jpg at the top, then 1.jpg and 2.jpg under 精修.
            Assert.True(Run(new Job(new VallevikFolder(folder), "传输订单", order.OrderGuid, order.Message.Guid, order.Message.Title, StorageType.Upload)));

            var package = FileService.GetFilePackage(order.OrderGuid, order.Message.Guid, GlobalContext.Current.BasicParam).Result;
            // The same message's file package, turned into a folder, is the source of the download
            // job.
            var download = new Job(package.ConvertToStorageFolder(), "传输订单", order.OrderGuid, order.Message.Guid, order.Message.Title, StorageType.Download);
            Assert.True(Run(download), download.ErrorMessage);

            // Downloads land under the user's order root, in the package's savePath.
            var saved = Path.Combine(GlobalContext.Current.UserConfig.OrderFileRootPath, package.savePath);
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "精修", "2.jpg")), File.ReadAllBytes(Path.Combine(saved, "精修", "2.jpg")));
            // Three files come back, since notes.txt was never uploaded.
            Assert.Equal(3, Directory.GetFiles(saved, "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void CancelledJobFinishesWhenRetried()
        {
            var order = NewOrder();
            // One 10 MiB file, so the job is still sending when the first progress report arrives.
            var job = new Job(new VallevikFolder(NewFolder(10 * 1024 * 1024)), "传输订单", order.OrderGuid, order.Message.Guid, order.Message.Title, StorageType.Upload);
            var cancelled = new ManualResetEventSlim();
            // Cancels from inside the first progress report.
            JobProcessChangeHandler cancel = (sender, done, total) => { sender.Cancel(); cancelled.Set(); };
            job.OnJobProcessChanged += cancel;
            job.Start();
            Assert.True(cancelled.Wait(30000));
            // Gives the cancelled job time to settle before its status is read.
            Thread.Sleep(500);
            // 4 is the status the job is in after Cancel.
            Assert.Equal(4, job.StatusId);
            // No photo id, since the upload never completed.
            Assert.Equal(0, job.Files[0].PhotoId);

            // The cancelling handler must go, or the retry would cancel itself too.
            job.OnJobProcessChanged -= cancel;
            long first = -1;
            job.OnJobProcessChanged += (sender, done, total) => { if (first < 0) first = done; };
            var ended = new ManualResetEventSlim();
            job.OnJobSuccess += j => ended.Set();
            job.ReTry();
            Assert.True(ended.Wait(60000));
            Assert.Equal(2, job.StatusId);
            // The first report of the retry must be past 4 MiB (4194304 bytes), so the retry did
            // not start again from zero.
            Assert.True(first > 4 * 1024 * 1024);
        }

        /// <summary>The part of the login chain the transfers need: the user, the token, the settings, the saved jobs.</summary>
        static void SignIn(string phone, string token)
        {
            GlobalContext.Current.Customer = new Customer { PhoneNumber = phone };
            GlobalContext.Current.BasicParam.UserToken = token;
            GlobalContext.Current.UserConfig = ConfigModel.Load(phone);
            // Runs after phone, token and settings are in place; the tests then see only the jobs
            // saved for that user.
            StorageManager.Current.Initialize();
        }

        [Fact]
        public void JobSavedWhileRunningComesBackForItsUserOnlyAndFinishesWhenRetried()
        {
            var order = NewOrder();
            var token = GlobalContext.Current.BasicParam.UserToken;
            SignIn(phone, token);
            // A 1000-byte file, then a 10 MiB one that is still running when the context restarts.
            var job = new Job(new VallevikFolder(NewFolder(1000, 10 * 1024 * 1024)), "传输订单", order.OrderGuid, order.Message.Guid, order.Message.Title, StorageType.Upload);
            var secondFile = new ManualResetEventSlim();
            // More than 1000 bytes done means the first file is through and the second has begun.
            job.OnJobProcessChanged += (sender, done, total) => { if (done > 1000) secondFile.Set(); };
            // Run through StorageManager, not Start, so the job is listed and saved.
            StorageManager.Current.RunJob(job);
            Assert.True(secondFile.Wait(30000));
            // Restart drops the session; no upload jobs are listed until someone signs in.
            GlobalContext.Restart();
            Assert.Empty(StorageManager.Current.UploadJobs);

            var other = BackendTests.NewPhone();
            // Another user signing in must not see the first user's saved job.
            SignIn(other, BackendTests.Register(fixture, UserType.影楼, other).UserToken);
            Assert.Empty(StorageManager.Current.Jobs);
            GlobalContext.Restart();

            SignIn(phone, token);
            var restored = Assert.Single(StorageManager.Current.UploadJobs);
            var ended = new ManualResetEventSlim();
            restored.OnJobSuccess += j => ended.Set();
            // Retried through the transfer view model's command, as the transfer window would do.
            new ViewModel.TransmissionViewModel().TryUpCommand.Execute(restored);
            Assert.True(ended.Wait(60000), restored.ErrorMessage);
            // A finished job leaves the upload list.
            Assert.Empty(StorageManager.Current.UploadJobs);
            var message = OrderService.GetOrderDetail(order.OrderGuid, GlobalContext.Current.BasicParam).Result.Chat.Single(m => m.Guid == order.Message.Guid);
            message.Convert();
            Assert.Equal(2, ((OrderFileMessage)message.DataObject).FileCount);
        }

        [Fact]
        public void CancelledUploadLeavesTheListAndTheSavedJobs()
        {
            var order = NewOrder();
            var token = GlobalContext.Current.BasicParam.UserToken;
            SignIn(phone, token);
            var job = new Job(new VallevikFolder(NewFolder(10 * 1024 * 1024)), "传输订单", order.OrderGuid, order.Message.Guid, order.Message.Title, StorageType.Upload);
            var started = new ManualResetEventSlim();
            job.OnJobProcessChanged += (sender, done, total) => started.Set();
            StorageManager.Current.RunJob(job);
            Assert.True(started.Wait(30000));
            // As TransmissionViewModel.CancelUp, once the backend has dropped the upload.
            Assert.True(OrderService.CancelUpload(job.MessageGuid, job.OrderGuid, GlobalContext.Current.BasicParam).Success);
            // Cancel and Remove follow the backend cancel; afterwards the job must be gone from
            // the list.
            job.Cancel();
            StorageManager.Current.Remove(job);
            Assert.Empty(StorageManager.Current.UploadJobs);

            GlobalContext.Restart();
            SignIn(phone, token);
            // After a restart and sign-in, the removed job does not come back.
            Assert.Empty(StorageManager.Current.UploadJobs);
        }

        [Fact]
        public void TransferListTabsSwitchThePanel()
        {
            var transfers = new ViewModel.TransmissionViewModel();
            var panels = new System.Collections.Generic.List<int>();
            // Takes the command parameters bound in TransmissionWindow.xaml, in order; they must
            // select panels 1 and 2.
            foreach (var parameter in ServerFixture.CommandParameters("TransmissionWindow.xaml", "SetPanelIndexCommand"))
            {
                transfers.SetPanelIndexCommand.Execute(parameter);
                panels.Add(transfers.PanelIndex);
            }
            Assert.Equal(new[] { 1, 2 }, panels);
        }

        [Fact]
        public void TokenCacheFetchesOnceAndReusesTheToken()
        {
            var token = QiniuTokenCache.GetUploadToken();
            // The info cached by the first call.
            var info = GlobalContext.Current.QiniuInfo;
            Assert.False(string.IsNullOrEmpty(token));
            Assert.Equal(token, QiniuTokenCache.GetUploadToken());
            // A second call returns the same token and keeps the same QiniuInfo object, so nothing
            // was fetched again.
            Assert.Same(info, GlobalContext.Current.QiniuInfo);

            GlobalContext.Current.QiniuInfo = null;
            GlobalContext.Current.BasicParam.UserToken = null;
            // With no cached info and no user token to fetch with, the call throws.
            Assert.Throws<InvalidOperationException>(() => QiniuTokenCache.GetUploadToken());
        }

        [Fact]
        public void PreviewTaskDownloadsItsUrlToItsFullPath()
        {
            var source = ServerFixture.NewFile(70000, 3);
            var upload = StorageFactory.CreateTask(CloudTasks.QiniuUploader);
            upload.File = new StorageFileInfo(StorageFileType.Order) { LocalPath = source, TaskType = CloudTasks.QiniuUploader };
            var uploaded = new ManualResetEventSlim();
            upload.OnCompleted += (s, ok, e) => uploaded.Set();
            upload.Start();
            Assert.True(uploaded.Wait(30000));
            // The object's URL is the Qiniu domain followed by the upload key.
            var url = "http://" + GlobalContext.Current.QiniuInfo.Domain + "/" + upload.File.Key;

            // As FolderViewer builds a preview task: only Url and FullPath (temp folder, hashed name).
            var preview = new Model.FileModel.FileTask
            {
                Name = "1.jpg",
                Url = url,
                FullPath = Path.Combine(GlobalContext.Current.TempDirectory, Helper.StringHelper.HashQiniuUrl(url)) + ".jpg"
            };
            // Sets the task up for Qiniu with the download config before Download is called.
            preview.InitCloud(Cloud.CloudConstcs.QINIU_CODE, null, GlobalContext.Current.QiniuInfo.Domain, Cloud.Enums.LoadEnum.LoadDwConfig);
            Assert.True(preview.Download());
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(preview.FullPath));
            // A successful download also moves the task to 下载完成.
            Assert.Equal(TaskStatus.下载完成, preview.TaskStatus);
        }
    }
}
