/*
 * Exercises the studio-facing calls and the create-order dialog against the fixture's backend
 * server. UploadPhoto pushes one generated file through a Qiniu uploader task using whatever user
 * token is current in GlobalContext, so each test sets that token before uploading. The tests then
 * read saved photos, products and requirements back through search, summary, profile and order
 * detail, and check that the dialog's own budget matches the server's order total.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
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
    /// <summary>The studio pages and the create-order dialog, through the calls their view models make.</summary>
    [Collection("server")]
    public class StudioTests
    {
        private readonly ServerFixture fixture;
        /// <summary>
        /// A fresh phone per test instance; it registers the photographer side and names that
        /// side's settings.
        /// </summary>
        private readonly string phone = BackendTests.NewPhone();

        public StudioTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            fixture.UseAsClient();
        }

        /// <summary>Uploads one photo as the single-photo screens do and answers its id.</summary>
        internal static long UploadPhoto(StorageFileType type, int size = 3000)
        {
            // The task is created as an uploader and its file is tagged the same way; the file
            // holds random bytes of the given size.
            var task = StorageFactory.CreateTask(CloudTasks.QiniuUploader);
            task.File = new StorageFileInfo(type) { LocalPath = ServerFixture.NewFile(size), TaskType = CloudTasks.QiniuUploader };
            var ended = new ManualResetEventSlim();
            // The handler is attached before Start so a fast completion still sets the event; the
            // wait gives up after 30 seconds, failing the test.
            task.OnCompleted += (s, ok, e) => ended.Set();
            task.Start();
            Assert.True(ended.Wait(30000));
            // A nonzero PhotoId shows the server registered the photo.
            Assert.NotEqual(0, task.File.PhotoId);
            return task.File.PhotoId;
        }

        [Fact]
        public void StudioSummaryCarriesItsPhotosAndItsPageOffersItsProducts()
        {
            var studio = BackendTests.Register(fixture, UserType.工作室, BackendTests.NewPhone());
            // UploadPhoto reads the current global token, so the studio's token is set first.
            GlobalContext.Current.BasicParam.UserToken = studio.UserToken;
            // Photo ids are boxed as object to fill the photo lists of UpdateUserInfo.
            var demo = Enumerable.Range(0, 3).Select(i => (object)UploadPhoto(StorageFileType.Product)).ToList();
            var environment = Enumerable.Range(0, 3).Select(i => (object)UploadPhoto(StorageFileType.Product)).ToList();
            Assert.True(PhotoStudioService.UpdateStudioInfo(new UpdateUserInfo { name = "有样片的工作室", demoPhoto = demo, environmentPhoto = environment }, studio).Result);
            // The product of photo type 2 is priced 12 with Status 2 and saved, which the studio
            // page below offers as Post(2,12,false).
            var product = PhotoStudioService.GetPhotoStudioProduct(studio).Result.First(p => p.PhotoTypeId == 2);
            product.Price = 12;
            product.Status = 2;
            PhotoStudioService.SavePhotoStudioProduct(product, studio);

            // The studio is found without a token, by part of its name.
            var found = PhotoStudioService.GetStudioByMainPage(null, null, "有样片", null, 0, new BasicParam()).Result.Items.Single();
            var photographer = BackendTests.Register(fixture, UserType.影楼, phone);
            var summary = PhotoStudioService.GetSimpleInfo(found.StudioId, photographer).Result;
            Assert.Equal("有样片的工作室", summary.Name);
            Assert.Equal(3, summary.DemoPhotos.Count);
            Assert.Equal(3, summary.EnvironmentPhotos.Count);
            Assert.All(summary.DemoPhotos, p => Assert.StartsWith(fixture.Server.Address, p.Url));

            // The studio page is fetched with typeId 2 and must carry the product's call and the
            // favourites call.
            var page = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(fixture.Server.Address + "/studio?guid=" + found.StudioGuid + "&from=&typeId=2");
            Assert.Contains("window.external.Post(2,12,false)", page);
            Assert.Contains("window.external.AddFavorites()", page);

            // A profile of one sample and two environment photos loads, its other slots blank.
            var fewer = BackendTests.Register(fixture, UserType.工作室, BackendTests.NewPhone());
            Assert.True(PhotoStudioService.UpdateStudioInfo(new UpdateUserInfo { name = "三张图的工作室", demoPhoto = demo.Take(1).ToList(), environmentPhoto = environment.Take(2).ToList() }, fewer).Result);
            var profile = PhotoStudioService.GetPhotoStudioInfo(fewer).Result;
            // Unfilled slots are present with Id 0.
            Assert.Equal((long)demo[0], profile.DemoPhoto1.Id);
            Assert.Equal(0, profile.DemoPhoto2.Id);
            Assert.Equal((long)environment[1], profile.EnvironmentPhoto2.Id);
            Assert.Equal(0, profile.EnvironmentPhoto3.Id);
        }

        [Fact]
        public void StepThreeButtonsSwitchTheStudioPanel()
        {
            var dialog = new ViewModel.CreateOrderViewModel();
            var panels = new List<int>();
            // The parameters come from CreateOrder.xaml itself, so each is a string or an Int32 as
            // the markup gives it, and the command must take both; the bound elements select
            // panels 1 and 2 in document order.
            foreach (var parameter in ServerFixture.CommandParameters("CreateOrder.xaml", "SelectStudioIndexCommand"))
            {
                dialog.SelectStudioIndexCommand.Execute(parameter);
                panels.Add(dialog.StudioPanelIndex);
            }
            Assert.Equal(new[] { 1, 2 }, panels);
        }

        [Fact]
        public void OptionListsOfTheCreateOrderDialogLoad()
        {
            // Every option list loads without a user token.
            var anonymous = new BasicParam();
            Assert.NotEmpty(SystemConfigService.GetPhotoType(anonymous).Result);
            Assert.NotEmpty(SystemConfigService.GetProcessRequire(anonymous).Result);
            Assert.All(SystemConfigService.GetPhotoRequireCatalog(anonymous).Result, c => Assert.NotEmpty(c.Items));
            Assert.Contains(SystemConfigService.GetDesignRequire(anonymous).Result, d => d.Fields.Count > 0);
            Assert.All(SystemConfigService.GetTimeRequire(anonymous).Result, t => Assert.True(t.UseHours > 0));
            Assert.NotEmpty(SystemConfigService.GetAllProvince(anonymous).Result.First().Cities);
        }

        [Fact]
        public void OrderWithItsRequiresAndAReferencePhotoUploadsItsOriginals()
        {
            var studio = BackendTests.Register(fixture, UserType.工作室, BackendTests.NewPhone());
            PhotoStudioService.UpdateStudioInfo(new UpdateUserInfo { name = "推荐工作室" }, studio);
            // The product of photo type 1 is priced 20 and given Status 2, and the recommendation
            // search below must then return exactly this studio.
            var product = PhotoStudioService.GetPhotoStudioProduct(studio).Result.First(p => p.PhotoTypeId == 1);
            product.Price = 20;
            product.Status = 2;
            PhotoStudioService.SavePhotoStudioProduct(product, studio);
            // Token and settings switch to the photographer of this instance's phone, so the
            // reference upload and the order belong to that side.
            GlobalContext.Current.BasicParam.UserToken = BackendTests.Register(fixture, UserType.影楼, phone).UserToken;
            GlobalContext.Current.UserConfig = ConfigModel.Load(phone);
            var me = GlobalContext.Current.BasicParam;

            var recommended = PhotoStudioService.GetRecommendStudio("推荐", 1, 20, 2, 0, 6, me).Result;
            var chosen = Assert.Single(recommended.Items);
            var reference = UploadPhoto(StorageFileType.Order);
            var order = new CreateOrder { name = "有要求的订单", timeRequireId = 3, studioId = chosen.Id, price = 20, quantity = 2, photoTypeId = 1, remark = "请注意肤色" };
            order.processRequire.Add(new ProcessRequireInput { processRequireId = 2 });
            order.photoRequire.Add(new PhotoRequireInput { catalogId = 1, photoRequireId = 2, examplePhotos = new List<PhotoRequireExampleInput> { new PhotoRequireExampleInput { photoId = reference } } });
            order.designRequire.Add(new DesignRequireInput { requireId = 2, price = 20, quantity = 1, fields = new List<DesignRequireFieldInput> { new DesignRequireFieldInput { fieldId = 1, value = "10寸" } } });
            var created = OrderService.CreateOrder(order, me).Result;
            // The server totals these choices to 120.
            Assert.Equal(120m, created.OrderTotal);
            // The bill is the budget the dialog showed for the same choices.
            var dialog = new ViewModel.CreateOrderViewModel();
            // The dialog is fed design 2 at price 20 and quantity 1, time option 3 selected, and
            // 20 per photo for 2 photos, and its BudgetPrice must equal the server's total.
            var design = SystemConfigService.GetDesignRequire(me).Result.First(d => d.Id == 2);
            design.Price = 20;
            design.Quantity = 1;
            dialog.DesignRequireInfoList.Add(design);
            var time = SystemConfigService.GetTimeRequire(me).Result.First(t => t.Id == 3);
            time.isSelected = true;
            dialog.TimeRequireList.Add(time);
            dialog.PhotoSinglePrice = 20;
            dialog.PhotoCount = 2;
            Assert.Equal((double)created.OrderTotal, dialog.BudgetPrice);
            // Two originals are uploaded, so the listing reports two photos.
            Assert.True(TransferTests.Run(new Job(new VallevikFolder(TransferTests.NewFolder(1000, 2000)), order.name, created.OrderGuid, created.Message.Guid, created.Message.Title, StorageType.Upload)));

            var listed = OrderService.SearchOrder(null, "有要求", "", "", 0, 10, me).Result.Items.Single();
            Assert.Equal(2, listed.PhotoCount);
            // The detail names each chosen requirement and keeps the reference photo's id as the
            // example.
            var detail = OrderService.GetOrderDetail(created.OrderGuid, me).Result;
            Assert.Equal("液化", detail.ProcessRequire.Single().ProcessRequireName);
            var photoRequire = detail.PhotoRequire.Single();
            Assert.Equal("白皙", photoRequire.PhotoRequireName);
            Assert.Equal(reference, photoRequire.ExamplePhotos.Single().Id);
            Assert.Equal("10寸", detail.DesignRequire.Single().Fields.Single().Value);
        }
    }
}
