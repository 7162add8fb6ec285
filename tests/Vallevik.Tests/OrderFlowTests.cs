/*
 * Drives orders through their whole life against the fixture's backend server, with a photographer
 * side and a studio side registered fresh for each test by the constructor. RunAs runs each
 * transfer job after swapping the global user token, so one client process can act for whichever
 * side owns the step. Only looks an order up by category and name, so each step can check where
 * the order now lists and which button ids it offers. UploadedOrder and ReturnedOrder build the
 * common starting points: an order with its originals uploaded, and one whose results the studio
 * has uploaded back.
 */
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
        /// <summary>
        /// The studio's numeric id, which orders are placed with; derived in the constructor.
        /// </summary>
        private readonly long studioId;

        public OrderFlowTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            fixture.UseAsClient();
            // The photographer's phone is kept so its settings can be loaded at the end of the
            // constructor; the studio's phone is not needed again.
            var phone = BackendTests.NewPhone();
            photographer = BackendTests.Register(fixture, UserType.影楼, phone);
            studio = BackendTests.Register(fixture, UserType.工作室, BackendTests.NewPhone());
            // The studio is given a name before its profile is read on the next line.
            PhotoStudioService.UpdateStudioInfo(new UpdateUserInfo { name = "流程工作室" }, studio);
            // The profile's Code minus 100000 is the id that orders address; a Code of "100042"
            // would give 42.
            studioId = long.Parse(PhotoStudioService.GetPhotoStudioInfo(studio).Result.Code) - 100000;
            // From here on UserConfig holds the photographer's settings, so downloads in these
            // tests, for either side, land under that OrderFileRootPath.
            GlobalContext.Current.UserConfig = ConfigModel.Load(phone);
        }

        /// <summary>Runs a transfer job as the given side, as StorageManager would.</summary>
        static void RunAs(BasicParam user, Job job)
        {
            // The job carries no user, so the acting side is chosen by setting the global token
            // before every job.
            GlobalContext.Current.BasicParam.UserToken = user.UserToken;
            // Clearing QiniuInfo keeps upload info fetched under the other side's token from being
            // reused.
            GlobalContext.Current.QiniuInfo = null;
            // A failed job fails the test with the job's own error message.
            Assert.True(TransferTests.Run(job), job.ErrorMessage);
        }

        OrderCreateResult UploadedOrder(string name, string folder)
        {
            // The order is created and its originals are uploaded as the photographer, against the
            // order's first message.
            var created = BackendTests.NewOrder(photographer, studioId, name).Result;
            RunAs(photographer, new Job(new VallevikFolder(folder), name, created.OrderGuid, created.Message.Guid, created.Message.Title, StorageType.Upload));
            return created;
        }

        /// <summary>
        /// Searches one category with no date range and takes the first 10 results; SingleOrDefault
        /// gives null when nothing matches and throws if more than one order in that category
        /// matches.
        /// </summary>
        static Order Only(int? typeId, BasicParam user, string key) => OrderService.SearchOrder(typeId, key, "", "", 0, 10, user).Result.Items.SingleOrDefault();

        [Fact]
        public void OrderGoesFromUploadToAcceptedToReturnedToDownloadedToCompleted()
        {
            // Two originals are uploaded, so the studio's download below must find two jpg files.
            var created = UploadedOrder("全流程", TransferTests.NewFolder(2000, 3000));
            // Once uploaded, the studio sees the order in category 6 offering buttons 3 and 2 in
            // that order, while the photographer sees it in category 7.
            Assert.Equal(new[] { 3, 2 }, Only(6, studio, "全流程").ButtonVisibility.Select(b => b.Id));
            Assert.Equal(1, OrderService.GetOrderCount(studio).Result.Count6);
            Assert.NotNull(Only(7, photographer, "全流程"));

            // Accepting moves the order out of the studio's category 6 into its category 7.
            var accepted = OrderService.AcceptOrder(created.OrderGuid, studio).Result;
            Assert.Null(Only(6, studio, "全流程"));
            Assert.Equal(new[] { 4 }, Only(7, studio, "全流程").ButtonVisibility.Select(b => b.Id));
            var studioConfig = GlobalContext.Current.UserConfig;
            // The studio downloads the originals from the package that the accept call returned.
            RunAs(studio, new Job(accepted.FilePackage.ConvertToStorageFolder(), "全流程", created.OrderGuid, accepted.Message.Guid, accepted.Message.Title, StorageType.Download));
            // Downloaded files land under OrderFileRootPath joined with the package's savePath.
            var originals = Path.Combine(studioConfig.OrderFileRootPath, accepted.FilePackage.savePath);
            Assert.Equal(2, Directory.GetFiles(originals, "*.jpg", SearchOption.AllDirectories).Length);

            // The studio's results are uploaded under the same message guid it downloaded from,
            // which the detail later names as the completed-file message.
            RunAs(studio, new Job(new VallevikFolder(TransferTests.NewFolder(4000)), "全流程", created.OrderGuid, accepted.Message.Guid, accepted.Message.Title, StorageType.Upload));
            // After the results come back, the photographer finds the order in category 8 with
            // buttons 5, 6 and 7.
            var returned = Only(8, photographer, "全流程");
            Assert.Equal(new[] { 5, 6, 7 }, returned.ButtonVisibility.Select(b => b.Id));

            var detail = OrderService.GetOrderDetail(created.OrderGuid, photographer).Result;
            // The completed-file message is picked out of the chat by its guid; LastOrDefault
            // keeps the latest if the guid appears more than once.
            var results = detail.Chat.LastOrDefault(c => c.Guid == detail.CompletedFileMessageKey);
            Assert.Equal(accepted.Message.Guid, results.Guid);
            var package = FileService.GetFilePackage(created.OrderGuid, results.Guid, photographer).Result;
            // The photographer downloads that message's package, which holds the single result
            // file.
            RunAs(photographer, new Job(package.ConvertToStorageFolder(), "全流程", created.OrderGuid, results.Guid, results.Title, StorageType.Download));
            Assert.Single(Directory.GetFiles(Path.Combine(GlobalContext.Current.UserConfig.OrderFileRootPath, package.savePath), "*.jpg", SearchOption.AllDirectories));

            // Commenting is refused until the order is completed, then accepted.
            Assert.False(OrderService.CommentOrder(created.OrderGuid, 5, "很好", photographer).Success);
            Assert.True(OrderService.CompleteOrder(created.OrderGuid, photographer).Success);
            Assert.True(OrderService.CommentOrder(created.OrderGuid, 5, "很好", photographer).Success);
            // A completed order lists in the photographer's category 4.
            Assert.NotNull(Only(4, photographer, "全流程"));
            var done = OrderService.GetOrderDetail(created.OrderGuid, photographer).Result;
            Assert.Equal(5, done.Score);
            Assert.Equal("很好", done.Comment);
            Assert.Equal(0, PhotoStudioService.GetPhotoStudioInfo(studio).Result.Balance);
        }

        [Fact]
        public void AnOrderIsWithdrawnAndAnUploadCancelled()
        {
            // With its originals uploaded the order can be withdrawn: category 7 offers the
            // photographer only button 2.
            var withdrawn = UploadedOrder("撤单", TransferTests.NewFolder(1000));
            Assert.Equal(new[] { 2 }, Only(7, photographer, "撤单").ButtonVisibility.Select(b => b.Id));
            Assert.True(OrderService.CancelOrder(withdrawn.OrderGuid, photographer).Success);
            // A search with a null category still finds the cancelled order, now with status 取消.
            Assert.Equal(OrderStatus.取消, Only(null, photographer, "撤单").OrderStatus);

            // This order is never uploaded, so it sits in category 0 with only button 1.
            var uploading = BackendTests.NewOrder(photographer, studioId, "取消上传").Result;
            Assert.Equal(new[] { 1 }, Only(0, photographer, "取消上传").ButtonVisibility.Select(b => b.Id));
            // An order still waiting for its upload cannot be cancelled with CancelOrder;
            // CancelUpload is the way out, and it removes the order from category 0.
            Assert.Equal("当前状态不能取消订单", OrderService.CancelOrder(uploading.OrderGuid, photographer).Error.Message);
            Assert.True(OrderService.CancelUpload(uploading.Message.Guid, uploading.OrderGuid, photographer).Success);
            Assert.Null(Only(0, photographer, "取消上传"));
            // A second CancelUpload on the same message fails, so the call is not repeatable.
            Assert.False(OrderService.CancelUpload(uploading.Message.Guid, uploading.OrderGuid, photographer).Success);
        }

        [Fact]
        public void SearchByKeyAndDatesPages()
        {
            // Twelve orders share the key prefix, are placed today and are never uploaded.
            for (int i = 0; i < 12; i++) { BackendTests.NewOrder(photographer, studioId, "分页" + i); }
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            // The fifth argument is an offset, not a page number: skipping 10 of 12 leaves 2
            // items, while TotalCount still counts all 12.
            var page2 = OrderService.SearchOrder(null, "分页", today, today, 10, 10, photographer).Result;
            Assert.Equal(12, page2.TotalCount);
            Assert.Equal(2, page2.Items.Count);
            var tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            // Start and end both set to tomorrow match none, so the date range bounds the day the
            // order was placed.
            Assert.Equal(0, OrderService.SearchOrder(null, "分页", tomorrow, tomorrow, 0, 10, photographer).Result.TotalCount);
            // The studio's search finds none of these orders, though they were placed with it.
            Assert.Equal(0, OrderService.SearchOrder(null, "分页", "", "", 0, 10, studio).Result.TotalCount);
        }

        [Fact]
        public void RefusedOrderIsInCategoryFiveAndIsDispatchedAgain()
        {
            var created = UploadedOrder("退回", TransferTests.NewFolder(1000));
            // An unknown reason id is refused; the first configured reason is then used.
            Assert.False(OrderService.RefuseOrder(created.OrderGuid, 999, studio).Success);
            var reason = SystemConfigService.GetRefuseReason(studio).Result.First();
            Assert.True(OrderService.RefuseOrder(created.OrderGuid, reason.Id, studio).Success);
            // The refused order lists in the photographer's category 5, counted once, and its last
            // event note names the reason.
            Assert.NotNull(Only(5, photographer, "退回"));
            Assert.Equal(1, OrderService.GetOrderCount(photographer).Result.Count5);
            Assert.Contains(reason.Name, OrderService.GetOrderDetail(created.OrderGuid, photographer).Result.Events.Last().Note);

            // Creating with referenceOrderGuid dispatches the refused order again under a new
            // name.
            var again = new CreateOrder { name = "退回重派", timeRequireId = 1, studioId = studioId, price = 10, quantity = 1, photoTypeId = 1, referenceOrderGuid = created.OrderGuid };
            Assert.True(OrderService.CreateOrder(again, photographer).Success);
            Assert.Null(Only(5, photographer, "退回"));
            var redispatched = Only(6, studio, "退回重派");
            Assert.Equal(OrderStatus.服务中, redispatched.OrderStatus);
            // The new order reports one photo though nothing was uploaded to it, matching the
            // single file of the refused order.
            Assert.Equal(1, redispatched.PhotoCount);
            // The key 退回 also matches 退回重派, so the old order is picked by guid; its status is now
            // 撤回.
            Assert.Equal(OrderStatus.撤回, OrderService.SearchOrder(null, "退回", "", "", 0, 10, photographer).Result.Items.Single(o => o.Guid == created.OrderGuid).OrderStatus);
        }

        /// <summary>An order whose results the studio has sent back (sub-status 50).</summary>
        OrderCreateResult ReturnedOrder(string name)
        {
            var created = UploadedOrder(name, TransferTests.NewFolder(1500));
            var accepted = OrderService.AcceptOrder(created.OrderGuid, studio).Result;
            // The studio accepts and uploads one result file under the accept message, without
            // first downloading the originals.
            RunAs(studio, new Job(new VallevikFolder(TransferTests.NewFolder(2500)), name, created.OrderGuid, accepted.Message.Guid, accepted.Message.Title, StorageType.Upload));
            return created;
        }

        [Fact]
        public void RepairRequestCarriesItsMarksAndUploadsItsFiles()
        {
            var created = ReturnedOrder("返修");
            var detail = OrderService.GetOrderDetail(created.OrderGuid, photographer).Result;
            // The package of the completed-file message is turned into a local folder, as the
            // results list shows it.
            var package = FileService.GetFilePackage(created.OrderGuid, detail.CompletedFileMessageKey, photographer).Result;
            var folder = Converter.FileModelConverter.ConvertFolderDtoToLocalEntity(true, package, null, FileBusinessType.完成件, GlobalContext.Current.UserConfig.OrderFileRootPath, package.savePath);
            var files = new ViewModel.FileListViewModel();
            files.Init(folder.ChildList, "完成件");
            var marked = folder.ChildList.OfType<Model.FileModel.FileTask>().First();
            // Giving a file an ImageTag is what marks it for repair: its RepairStatus becomes 返修中,
            // and GetRepairItems picks it up.
            marked.ImageTag = new Model.FileModel.ImageTag();
            Assert.Equal(RepairStatus.返修中, marked.RepairStatus);

            // The example photo is written straight into the local object store under the
            // backend's bucket and then registered with CreatePhoto, so no upload task is needed;
            // its size 5 matches the bytes written.
            var stored = CloudSdk.LocalObjectStore.ObjectPath(VallevikServer.BackendServer.Bucket, "CKP-repair.jpg");
            File.WriteAllBytes(stored, new byte[5]);
            var example = FileService.CreatePhoto(new CreatePhoto { key = "CKP-repair.jpg", size = 5, Name = "ref.jpg" }, photographer).Result;
            var request = OrderService.PostRepair(created.OrderGuid, "脸再瘦一点", new[] { example }.ToList(), true, photographer, files.GetRepairItems());
            Assert.True(request.Success, request.Error?.Message);
            // Posting the repair puts the order in status 返修中.
            Assert.Equal(OrderStatus.返修中, Only(null, photographer, "返修").OrderStatus);

            // The photographer uploads one file under the repair message, after which the studio
            // lists the order in category 9 with button 3.
            RunAs(photographer, new Job(new VallevikFolder(TransferTests.NewFolder(800)), "返修", created.OrderGuid, request.Result.Guid, request.Result.Title, StorageType.Upload));
            Assert.Equal(new[] { 3 }, Only(9, studio, "返修").ButtonVisibility.Select(b => b.Id));
            var message = OrderService.GetOrderDetail(created.OrderGuid, studio).Result.Chat.Single(m => m.Guid == request.Result.Guid);
            // The repair message's Data is JSON: its first repair item points at the marked photo,
            // and fileCount counts the one uploaded file.
            var data = Newtonsoft.Json.Linq.JObject.Parse(message.Data);
            Assert.Equal(marked.PhotoId, (long)data["repairItems"][0]["originalImageId"]);
            Assert.Equal(1, (int)data["fileCount"]);
            Assert.Equal("脸再瘦一点", message.Remark);
        }

        [Fact]
        public void ComplaintIsRecordedShownAndWithdrawn()
        {
            var created = ReturnedOrder("投诉");
            // The complaint choices offer reason 7 and cap the refund at 36, so 40 is refused with
            // 退款金额超出上限 and 30 goes through.
            var choices = OrderService.GetComplaintBaseDataList(created.OrderGuid, photographer).Result;
            Assert.Contains(choices.Reasons, r => r.Id == 7);
            Assert.Equal(36, choices.MaxRefoundMoney);
            var complaint = new ComplaintInfo { orderId = created.OrderGuid, reasonId = 7, hopeId = 20, hopeRefundAmount = 40, additionReason = "迟到" };
            Assert.Equal("退款金额超出上限", PhotoGrapherService.SubmitComplaint(complaint, photographer).Error.Message);
            complaint.hopeRefundAmount = 30;
            Assert.True(PhotoGrapherService.SubmitComplaint(complaint, photographer).Success);

            // The detail reports the complaint as open and cancellable, showing reason 7 as 其它 and
            // hope 20 as 退款.
            var detail = OrderService.GetOrderDetail(created.OrderGuid, photographer).Result;
            Assert.True(detail.HasComplaint);
            Assert.True(detail.CanCancelComplaint);
            Assert.Equal("其它", detail.ComplaintReason);
            Assert.Equal("退款", detail.ComplaintHope);
            Assert.Equal(OrderStatus.投诉中, Only(null, photographer, "投诉").OrderStatus);
            // Withdrawing the complaint returns the order to the photographer's category 8.
            Assert.True(OrderService.CancelComplaint(created.OrderGuid, photographer).Success);
            Assert.NotNull(Only(8, photographer, "投诉"));
        }

        [Fact]
        public void CommentThenAppendedCommentShowInTheDetail()
        {
            var created = ReturnedOrder("评价");
            Assert.True(OrderService.CompleteOrder(created.OrderGuid, photographer).Success);
            // Appending is refused until a first comment exists, even on a completed order.
            Assert.False(OrderService.AppendComment(created.OrderGuid, "追评", photographer).Success);
            Assert.True(OrderService.CommentOrder(created.OrderGuid, 4, "不错", photographer).Success);
            Assert.True(OrderService.AppendComment(created.OrderGuid, "追评", photographer).Success);
            // Read as the studio, the detail shows the score, the comment and the appended
            // comment.
            var detail = OrderService.GetOrderDetail(created.OrderGuid, studio).Result;
            Assert.Equal(4, detail.Score);
            Assert.Equal("不错", detail.Comment);
            Assert.Equal("追评", detail.CommentAgain);
        }

        [Fact]
        public void OrderPayQrCodeIsAnUnpaidBill()
        {
            var created = BackendTests.NewOrder(photographer, studioId, "支付").Result;
            var qrCode = OrderService.GetOrderPayQrCode(created.OrderGuid, photographer).Result;
            // The QR code asked for later is the same one returned at creation.
            Assert.Equal(created.QrCode, qrCode);
            // The flow number is the text after the last '/'; for a code ending in /pay/F123 it is
            // F123.
            var flowNumber = qrCode.Substring(qrCode.LastIndexOf('/') + 1);
            // The payment page for that flow number shows 待支付, and PaymentStatusId stays 0 until
            // the server marks the flow paid.
            Assert.Contains("待支付", new System.Net.WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString(fixture.Server.Address + "/pay?flowNumber=" + flowNumber));
            Assert.Equal(0, OrderService.GetOrderDetail(created.OrderGuid, photographer).Result.PaymentStatusId);

            // Once the flow is paid the status reads 1 and no further QR code is issued.
            fixture.Server.MarkPaid(flowNumber);
            Assert.Equal(1, OrderService.GetOrderDetail(created.OrderGuid, photographer).Result.PaymentStatusId);
            Assert.False(OrderService.GetOrderPayQrCode(created.OrderGuid, photographer).Success);
        }
    }
}
