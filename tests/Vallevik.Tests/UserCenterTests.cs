/*
 * Checks the user center against the test server with a studio registered per test and its token
 * made global. The tests drive balance, withdrawal, bill export, certification, product saving and
 * deposit through the service calls and view models. EarnFromAnOrder plays out a whole paid order
 * between a photographer and the studio, so the studio ends with a balance of 40. It reuses
 * TransferTests' folder and job helpers for the upload each side makes.
 */
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Vallevik.Core.Storage;
using Vallevik.Model;
using Vallevik.Model.Api_Entites;
using Vallevik.Services;
using Vallevik.Storage;
using Vallevik.Storage.Qiniu;
using Xunit;
using static Vallevik.Model.Enums;

namespace Vallevik.Tests
{
    /// <summary>The user center's money, export, certification, product and deposit jobs.</summary>
    [Collection("server")]
    public class UserCenterTests
    {
        private readonly ServerFixture fixture;
        private readonly string studioPhone = BackendTests.NewPhone();
        /// <summary>
        /// The studio's own parameters, passed to calls made on its behalf whatever token is
        /// global.
        /// </summary>
        private readonly BasicParam studio;

        public UserCenterTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            fixture.UseAsClient();
            studio = BackendTests.Register(fixture, UserType.工作室, studioPhone);
            GlobalContext.Current.BasicParam.UserToken = studio.UserToken;
        }

        /// <summary>A paid order of 40 the studio has finished, so the studio earns its total.</summary>
        void EarnFromAnOrder()
        {
            PhotoStudioService.UpdateStudioInfo(new UpdateUserInfo { name = "收入工作室" }, studio);
            // Same rule as in TransferTests: the id is the info Code minus 100000.
            var studioId = long.Parse(PhotoStudioService.GetPhotoStudioInfo(studio).Result.Code) - 100000;
            var photographer = BackendTests.Register(fixture, UserType.影楼, BackendTests.NewPhone());
            var created = BackendTests.NewOrder(photographer, studioId, "收入").Result;
            // The flow number is the part of QrCode after its last '/'; a QrCode ending in "/F1"
            // gives "F1". Marking it paid lets the order proceed.
            fixture.Server.MarkPaid(created.QrCode.Substring(created.QrCode.LastIndexOf('/') + 1));
            // The photographer's token is made global so the first upload is the photographer's.
            GlobalContext.Current.BasicParam.UserToken = photographer.UserToken;
            Assert.True(TransferTests.Run(new Job(new VallevikFolder(TransferTests.NewFolder(100)), "收入", created.OrderGuid, created.Message.Guid, created.Message.Title, StorageType.Upload)));
            var accepted = OrderService.AcceptOrder(created.OrderGuid, studio).Result;
            GlobalContext.Current.BasicParam.UserToken = studio.UserToken;
            // Clears the cached Qiniu info so the studio's upload fetches it again under the
            // studio's token.
            GlobalContext.Current.QiniuInfo = null;
            // The studio uploads to the message returned by AcceptOrder, not to the order's first
            // message.
            Assert.True(TransferTests.Run(new Job(new VallevikFolder(TransferTests.NewFolder(100)), "收入", created.OrderGuid, accepted.Message.Guid, accepted.Message.Title, StorageType.Upload)));
            // Completion by the photographer is what credits the studio.
            Assert.True(OrderService.CompleteOrder(created.OrderGuid, photographer).Success);
        }

        [Fact]
        public void EachNavigationButtonOpensItsPage()
        {
            // The view model reads CustomerInfo, so it is set before the model is built; it starts
            // on the product page.
            GlobalContext.Current.CustomerInfo = PhotoStudioService.GetPhotoStudioInfo(studio).Result;
            var center = new ViewModel.UserCenterViewModel();
            Assert.EndsWith("/StudioProductPage.xaml", center.PageUrl);
            var pages = new List<string>();
            // Runs each ChangePageCommand parameter bound in UserCenter.xaml, in order.
            foreach (var parameter in ServerFixture.CommandParameters("UserCenter.xaml", "ChangePageCommand"))
            {
                center.ChangePageCommand.Execute(parameter);
                // Keeps only the file name after the last '/'.
                pages.Add(center.PageUrl.Substring(center.PageUrl.LastIndexOf('/') + 1));
            }
            Assert.Equal(new[] { "StudioProductPage.xaml", "UserFundsPage.xaml", "UserInfoPage.xaml", "SystemSettingPage.xaml", "AboutPage.xaml" }, pages);
        }

        [Fact]
        public void WithdrawalWithItsCodeLowersTheBalanceAndIsListed()
        {
            EarnFromAnOrder();
            Assert.Equal(40, PhotoStudioService.GetPhotoStudioInfo(studio).Result.Balance);
            PhotoStudioService.SendWithdrawalSms(studio);
            // The SMS code is read back from the test server for the studio's phone.
            Assert.True(PhotoStudioService.Withdrawal(15, fixture.Server.SmsCode(studioPhone), studio).Result);

            // 40 - 15 = 25.
            Assert.Equal(25, PhotoStudioService.GetPhotoStudioInfo(studio).Result.Balance);
            Assert.Equal(15, Assert.Single(PhotoStudioService.GetWithdrawList(0, 30, studio).Result.Items).Amount);
            // Records come newest first: the withdrawal, then the order income.
            Assert.Equal(new[] { "提现", "订单收入" }, PhotoStudioService.GetAccountRecordList(0, 30, studio).Result.Items.Select(i => i.BusinessTypeText));
        }

        [Fact]
        public void ExportedBillHoldsTheAccountRows()
        {
            EarnFromAnOrder();
            GlobalContext.Current.CustomerInfo = PhotoStudioService.GetPhotoStudioInfo(studio).Result;
            var export = new ViewModel.ExportTableViewModel { StartDate = DateTime.Today, EndDate = DateTime.Today };
            // A page size of int.MaxValue fetches every record in today's range.
            var records = PhotoStudioService.GetAccountRecordList(0, int.MaxValue, studio, export.StartDate, export.EndDate).Result.Items;
            var folder = Path.Combine(Path.GetTempPath(), "vallevik-export-" + Guid.NewGuid().ToString("N"));
            // exportData is not public, so reflection calls it with the records and the target
            // folder.
            typeof(ViewModel.ExportTableViewModel).GetMethod("exportData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(export, new object[] { records, folder });

            using (var package = new ExcelPackage(new FileInfo(Path.Combine(folder, export.ExcelFileName))))
            {
                // Worksheets in this library are numbered from 1.
                var sheet = package.Workbook.Worksheets[1];
                Assert.Equal("流水号", sheet.Cells[1, 1].Value);
                Assert.Equal("影楼名称", sheet.Cells[1, 8].Value);
                Assert.Equal("订单收入", sheet.Cells[2, 2].Value);
                Assert.Equal("收入", sheet.Cells[2, 9].Value);
                Assert.Equal(40.0, Convert.ToDouble(sheet.Cells[2, 11].Value));
                // Row 1 holds headers and row 2 the one income record; row 3 is empty, so there is
                // only that one row.
                Assert.Null(sheet.Cells[3, 1].Value);
            }
        }

        [Fact]
        public void CertificationWithUploadedPhotosWaitsForReview()
        {
            // Each upload returns the new photo's id.
            var logo = StudioTests.UploadPhoto(StorageFileType.Logo);
            var idCardA = StudioTests.UploadPhoto(StorageFileType.IdCard);
            var idCardB = StudioTests.UploadPhoto(StorageFileType.IdCard);
            var info = new UpdateUserInfo { name = "认证工作室", photoId = logo, idCardAPhotoId = idCardA, idCardBPhotoId = idCardB, province = 2, city = 201, address = "天河路1号", alipayId = "a@b.c", alipayName = "张三" };
            Assert.True(PhotoStudioService.UpdateStudioInfo(info, studio).Result);

            var profile = PhotoStudioService.GetPhotoStudioInfo(studio).Result;
            // Saving the full details with ID photos moves the studio to 待审核.
            Assert.Equal(CertifiedStauts.待审核, profile.CertifiedStauts);
            Assert.Equal(idCardA, profile.IdCardAPhotoInfo.Id);
            Assert.Equal(201, profile.City);
            // While under review, a further update is refused.
            Assert.False(PhotoStudioService.UpdateStudioInfo(new UpdateUserInfo { name = "改名" }, studio).Success);
        }

        [Fact]
        public void ProductSavedWithFivePhotosAndADescriptionIsListed()
        {
            PhotoStudioService.UpdateStudioInfo(new UpdateUserInfo { name = "产品工作室" }, studio);
            // The studio's product with photo type 3.
            var product = PhotoStudioService.GetPhotoStudioProduct(studio).Result.First(p => p.PhotoTypeId == 3);
            // Five examples, each an uploaded original and modified photo.
            product.Examples = Enumerable.Range(0, 5).Select(i => new StudioProductPhoto
            {
                OriginalPhotoId = StudioTests.UploadPhoto(StorageFileType.Product),
                ModifyPhotoId = StudioTests.UploadPhoto(StorageFileType.Product)
            }).ToList();
            product.Description = "儿童照精修，肤色自然通透，背景干净，七十二小时回件";
            product.Price = 9;
            product.Status = 2;
            Assert.True(PhotoStudioService.SavePhotoStudioProduct(product, studio).Success);

            var saved = PhotoStudioService.GetPhotoStudioProduct(studio).Result.First(p => p.Id == product.Id);
            Assert.Equal(5, saved.Examples.Count);
            // Example URLs point at the test server.
            Assert.All(saved.Examples, e => Assert.StartsWith(fixture.Server.Address, e.ModifyPhotoUrl));
            Assert.Equal(product.Description, saved.Description);
            // Found through the main page search by name and type 3 with an empty BasicParam.
            var listed = PhotoStudioService.GetStudioByMainPage(null, null, "产品工作室", 3, 0, new BasicParam()).Result.Items.Single();
            // The listing shows the first example's modified photo.
            Assert.Equal(saved.Examples[0].ModifyPhotoUrl, listed.PhotoUrl);
        }

        [Fact]
        public void DepositBillStaysUnpaidAndItsRefundNeedsTheCode()
        {
            var type = PhotoStudioService.GetDepositType(studio);
            Assert.True(type.Success);
            var bill = PhotoStudioService.PayDeposit(1, studio).Result;
            // Deposit type 1 costs 1000.
            Assert.Equal(1000, type.Result.First(t => t.id == 1).amount);
            // The pay page for this flow number still shows 待支付.
            Assert.Contains("待支付", new WebClient { Encoding = Encoding.UTF8 }.DownloadString(fixture.Server.Address + "/pay?flowNumber=" + bill.flowNumber));
            Assert.Equal(0, PhotoStudioService.GetPhotoStudioInfo(studio).Result.Recognizance);

            // A wrong code is refused before anything else is checked.
            Assert.Equal("验证码错误", PhotoStudioService.RefundDeposit("000000", studio).Error.Message);
            PhotoStudioService.SendRefundDepositSms(studio);
            // With the right code but nothing paid, the refund is refused with 未缴纳保证金.
            Assert.Equal("未缴纳保证金", PhotoStudioService.RefundDeposit(fixture.Server.SmsCode(studioPhone), studio).Error.Message);
            fixture.Server.MarkPaid(bill.flowNumber);
            // Once the bill is marked paid, the deposit shows as 1000.
            Assert.Equal(1000, PhotoStudioService.GetPhotoStudioInfo(studio).Result.Recognizance);
            Assert.True(PhotoStudioService.RefundDeposit(fixture.Server.SmsCode(studioPhone), studio).Success);
            // A successful refund brings the deposit back to 0.
            Assert.Equal(0, PhotoStudioService.GetPhotoStudioInfo(studio).Result.Recognizance);
        }
    }
}
