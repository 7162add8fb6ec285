using System;
using System.IO;
using System.Linq;
using Vallevik.Model;
using Vallevik.Model.Api_Entites;
using Vallevik.Services;
using Vallevik.Storage;
using Vallevik.Storage.Qiniu;
using Xunit;
using static Vallevik.Model.Enums;

namespace Vallevik.Tests
{
    /// <summary>
    /// Orders moved as the order page's actions move them: the calls NewOrderDetailViewModel makes
    /// and the transfer jobs it runs, for both sides.
    /// </summary>
    [Collection("server")]
    public class OrderFlowTests
    {
        private readonly ServerFixture fixture;
        private readonly BasicParam photographer;
        private readonly BasicParam studio;
        private readonly long studioId;

        public OrderFlowTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            GlobalContext.ServerAddress = fixture.Server.Address;
            GlobalContext.ConfigRootPath = Path.Combine(Path.GetTempPath(), "vallevik-config-" + Guid.NewGuid().ToString("N"));
            QiniuTokenProvider.TokenAccessor = QiniuTokenCache.GetUploadToken;
            var phone = BackendTests.NewPhone();
            photographer = BackendTests.Register(fixture, UserType.影楼, phone);
            studio = BackendTests.Register(fixture, UserType.工作室, BackendTests.NewPhone());
            PhotoStudioService.UpdateStudioInfo(new UpdateUserInfo { name = "流程工作室" }, studio);
            studioId = long.Parse(PhotoStudioService.GetPhotoStudioInfo(studio).Result.Code) - 100000;
            GlobalContext.Current.UserConfig = ConfigModel.Load(phone);
        }

        /// <summary>Runs a transfer job as the given side, as StorageManager would.</summary>
        static void RunAs(BasicParam user, Job job)
        {
            GlobalContext.Current.BasicParam.UserToken = user.UserToken;
            GlobalContext.Current.QiniuInfo = null;
            Assert.True(TransferTests.Run(job), job.ErrorMessage);
        }

        OrderCreateResult UploadedOrder(string name, string folder)
        {
            var created = BackendTests.NewOrder(photographer, studioId, name).Result;
            RunAs(photographer, new Job(new VallevikFolder(folder), name, created.OrderGuid, created.Message.Guid, created.Message.Title, StorageType.Upload));
            return created;
        }

        static Order Only(int? typeId, BasicParam user, string key) => OrderService.SerachOrder(typeId, key, "", "", 0, 10, user).Result.Items.SingleOrDefault();

        [Fact]
        public void OrderGoesFromUploadToAcceptedToReturnedToDownloadedToCompleted()
        {
            var created = UploadedOrder("全流程", TransferTests.NewFolder(2000, 3000));
            Assert.Equal(new[] { 3, 2 }, Only(6, studio, "全流程").ButtonVisibility.Select(b => b.Id));
            Assert.Equal(1, OrderService.GetOrderCount(studio).Result.Count6);
            Assert.NotNull(Only(7, photographer, "全流程"));

            var accepted = OrderService.AcceptOrder(created.OrderGuid, studio).Result;
            Assert.Null(Only(6, studio, "全流程"));
            Assert.Equal(new[] { 4 }, Only(7, studio, "全流程").ButtonVisibility.Select(b => b.Id));
            var studioConfig = GlobalContext.Current.UserConfig;
            RunAs(studio, new Job(accepted.FilePackage.ConvertToStorageFolder(), "全流程", created.OrderGuid, accepted.Message.Guid, accepted.Message.Title, StorageType.Download));
            var originals = Path.Combine(studioConfig.OrderFileRootPath, accepted.FilePackage.savePath);
            Assert.Equal(2, Directory.GetFiles(originals, "*.jpg", SearchOption.AllDirectories).Length);

            RunAs(studio, new Job(new VallevikFolder(TransferTests.NewFolder(4000)), "全流程", created.OrderGuid, accepted.Message.Guid, accepted.Message.Title, StorageType.Upload));
            var returned = Only(8, photographer, "全流程");
            Assert.Equal(new[] { 5, 6, 7 }, returned.ButtonVisibility.Select(b => b.Id));

            var detail = OrderService.GetOrderDetail(created.OrderGuid, photographer).Result;
            var results = detail.Chat.LastOrDefault(c => c.Guid == detail.CompletedFileMessageKey);
            Assert.Equal(accepted.Message.Guid, results.Guid);
            var package = FileService.GetFilePackage(created.OrderGuid, results.Guid, photographer).Result;
            RunAs(photographer, new Job(package.ConvertToStorageFolder(), "全流程", created.OrderGuid, results.Guid, results.Title, StorageType.Download));
            Assert.Single(Directory.GetFiles(Path.Combine(GlobalContext.Current.UserConfig.OrderFileRootPath, package.savePath), "*.jpg", SearchOption.AllDirectories));

            Assert.False(OrderService.CommentOrder(created.OrderGuid, 5, "很好", photographer).Success);
            Assert.True(OrderService.CompleteOrder(created.OrderGuid, photographer).Success);
            Assert.True(OrderService.CommentOrder(created.OrderGuid, 5, "很好", photographer).Success);
            Assert.NotNull(Only(4, photographer, "全流程"));
            var done = OrderService.GetOrderDetail(created.OrderGuid, photographer).Result;
            Assert.Equal(5, done.Score);
            Assert.Equal("很好", done.Comment);
            Assert.Equal(0, PhotoStudioService.GetPhotoStudioInfo(studio).Result.Balance);
        }

        [Fact]
        public void AnOrderIsWithdrawnAndAnUploadCancelled()
        {
            var withdrawn = UploadedOrder("撤单", TransferTests.NewFolder(1000));
            Assert.Equal(new[] { 2 }, Only(7, photographer, "撤单").ButtonVisibility.Select(b => b.Id));
            Assert.True(OrderService.CancelOrder(withdrawn.OrderGuid, photographer).Success);
            Assert.Equal(OrderStatus.取消, Only(null, photographer, "撤单").OrderStatus);

            var uploading = BackendTests.NewOrder(photographer, studioId, "取消上传").Result;
            Assert.Equal(new[] { 1 }, Only(0, photographer, "取消上传").ButtonVisibility.Select(b => b.Id));
            Assert.True(OrderService.CancelUpload(uploading.Message.Guid, uploading.OrderGuid, photographer).Success);
            Assert.Null(Only(0, photographer, "取消上传"));
            Assert.False(OrderService.CancelUpload(uploading.Message.Guid, uploading.OrderGuid, photographer).Success);
        }

        [Fact]
        public void SearchByKeyAndDatesPages()
        {
            for (int i = 0; i < 12; i++) { BackendTests.NewOrder(photographer, studioId, "分页" + i); }
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            var page2 = OrderService.SerachOrder(null, "分页", today, today, 10, 10, photographer).Result;
            Assert.Equal(12, page2.TotalCount);
            Assert.Equal(2, page2.Items.Count);
            var tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            Assert.Equal(0, OrderService.SerachOrder(null, "分页", tomorrow, tomorrow, 0, 10, photographer).Result.TotalCount);
            Assert.Equal(0, OrderService.SerachOrder(null, "分页", "", "", 0, 10, studio).Result.TotalCount);
        }

        [Fact]
        public void RefusedOrderIsInCategoryFiveAndIsDispatchedAgain()
        {
            var created = UploadedOrder("退回", TransferTests.NewFolder(1000));
            Assert.False(OrderService.RefuseOrder(created.OrderGuid, 999, studio).Success);
            var reason = SystemConfigService.GetRefuseReason(studio).Result.First();
            Assert.True(OrderService.RefuseOrder(created.OrderGuid, reason.Id, studio).Success);
            Assert.NotNull(Only(5, photographer, "退回"));
            Assert.Equal(1, OrderService.GetOrderCount(photographer).Result.Count5);
            Assert.Contains(reason.Name, OrderService.GetOrderDetail(created.OrderGuid, photographer).Result.Events.Last().Note);

            var again = new CreateOrder { name = "退回重派", timeRequireId = 1, studioId = studioId, price = 10, quantity = 1, photoTypeId = 1, referenceOrderGuid = created.OrderGuid };
            Assert.True(OrderService.CreateOrder(again, photographer).Success);
            Assert.Null(Only(5, photographer, "退回"));
            var redispatched = Only(6, studio, "退回重派");
            Assert.Equal(OrderStatus.服务中, redispatched.OrderStatus);
            Assert.Equal(1, redispatched.PhotoCount);
            Assert.Equal(OrderStatus.撤回, OrderService.SerachOrder(null, "退回", "", "", 0, 10, photographer).Result.Items.Single(o => o.Guid == created.OrderGuid).OrderStatus);
        }
    }
}
