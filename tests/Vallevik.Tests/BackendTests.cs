using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vallevik.Model;
using Vallevik.Model.Api_Entites;
using Vallevik.Services;
using Xunit;
using static Vallevik.Model.Enums;

namespace Vallevik.Tests
{
    /// <summary>The backend stand-in, driven through the client's own service classes.</summary>
    [Collection("server")]
    public class BackendTests
    {
        /// <summary>
        /// Static and shared by every test in the process; Interlocked keeps each number unique
        /// even when tests run on several threads.
        /// </summary>
        private static int phones;
        private readonly ServerFixture fixture;

        public BackendTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            fixture.UseAsClient();
        }

        /// <summary>
        /// Gives 11 digits, for example the fifth call gives "139" + "00000005" = "13900000005".
        /// </summary>
        public static string NewPhone() => "139" + System.Threading.Interlocked.Increment(ref phones).ToString("D8");

        /// <summary>Registers as RegisterViewModel does; the SMS code comes from the server's own record.</summary>
        public static BasicParam Register(ServerFixture fixture, UserType type, string phone, string password = "secret1")
        {
            // An empty BasicParam carries no token, so every registration step runs signed out.
            var anonymous = new BasicParam();
            Assert.True(RegisterService.SendSmsCode(type, phone, anonymous).Result);
            // No real SMS is sent, so the test reads the code the server stored for this phone.
            var sms = fixture.Server.SmsCode(phone);
            Assert.True(RegisterService.VerifyRegisterSms(phone, sms, anonymous).Result);
            var response = RegisterService.Register(type, phone, password, sms, anonymous);
            Assert.True(response.Success, response.Error?.Message);
            // Only the token is kept, in the same "Bearer " form used for signed-in calls
            // elsewhere in these tests.
            return new BasicParam { UserToken = "Bearer " + response.Result.Token };
        }

        /// <summary>
        /// Registers a studio and names it; when a photo type is given, the product of that type
        /// gets the price and Status 2 and is saved. First throws if the studio has no product of
        /// that type.
        /// </summary>
        BasicParam Studio(string name, int photoTypeId = 0, decimal price = 0)
        {
            var studio = Register(fixture, UserType.工作室, NewPhone());
            Assert.True(PhotoStudioService.UpdateStudioInfo(new UpdateUserInfo { name = name }, studio).Result);
            if (photoTypeId != 0)
            {
                var product = PhotoStudioService.GetPhotoStudioProduct(studio).Result.First(p => p.PhotoTypeId == photoTypeId);
                product.Price = price;
                product.Status = 2;
                Assert.True(PhotoStudioService.SavePhotoStudioProduct(product, studio).Success);
            }
            return studio;
        }

        /// <summary>
        /// Reverses the server's numbering of Code, for example Code "100042" gives id 42.
        /// </summary>
        static long IdOf(BasicParam studio) => long.Parse(PhotoStudioService.GetPhotoStudioInfo(studio).Result.Code) - 100000;

        [Fact]
        public void RegisterThenLoginThenProfile()
        {
            var phone = NewPhone();
            Register(fixture, UserType.影楼, phone);

            // Register used its default password "secret1", which is the one signed in with here.
            var login = LoginService.Login(phone, "secret1", new BasicParam());
            Assert.True(login.Success);
            Assert.Equal(UserType.影楼, login.Result.Customer.UserType);
            var token = new BasicParam { UserToken = "Bearer " + login.Result.Token };
            Assert.True(PhotoGrapherService.UpdatePhotoGrapherInfo(new UpdateUserInfo { name = "青春影楼", address = "一路1号" }, token).Result);
            var profile = PhotoGrapherService.GetPhotoGrapherInfo(token).Result;
            Assert.Equal("青春影楼", profile.Name);
            Assert.Equal(phone, profile.PhoneNumber);
            Assert.Equal(CertifiedStauts.待审核, profile.CertifiedStauts);
            Assert.NotEmpty(profile.PhotoTypeQuotation);
        }

        [Fact]
        public void AccountErrorPathsAnswerWithTheirMessages()
        {
            var phone = NewPhone();
            Register(fixture, UserType.影楼, phone);
            Assert.Equal("用户名或密码错误", LoginService.Login(phone, "wrong", new BasicParam()).Error.Message);
            Assert.Equal("该手机号已注册", RegisterService.SendSmsCode(UserType.影楼, phone, new BasicParam()).Error.Message);
            var other = NewPhone();
            RegisterService.SendSmsCode(UserType.工作室, other, new BasicParam());
            // Any code other than the one stored for this phone is refused with the same message.
            Assert.Equal("验证码错误", RegisterService.VerifyRegisterSms(other, "000000x", new BasicParam()).Error.Message);
            // Register checks the SMS code again on its own, so a wrong code fails here too.
            Assert.False(RegisterService.Register(UserType.工作室, other, "pw", "000000x", new BasicParam()).Success);
            var noToken = PhotoGrapherService.GetPhotoGrapherInfo(new BasicParam());
            Assert.False(noToken.Success);
            Assert.Equal("请先登录", noToken.Error.Message);
        }

        [Fact]
        public void FindPasswordThenChangeItBySmsAndByTheOldOne()
        {
            var phone = NewPhone();
            Register(fixture, UserType.影楼, phone);
            var anonymous = new BasicParam();
            // Cleared so that the find-password view model runs signed out, like the real page
            // before login.
            GlobalContext.Current.BasicParam.UserToken = null;
            // ForgetPwdPage: Cleanup when made, Load when shown; the password boxes fill Pwd and ConfirmPwd.
            var find = new ViewModel.ForgetPwdViewModel();
            find.Cleanup();
            find.LoadCommand.Execute(null);
            find.PhoneNumber = phone;
            find.SendSmsCommand.Execute(null);
            find.SmsCode = fixture.Server.SmsCode(phone);
            find.NextStepCommand.Execute(null);
            // StepIndex reaches 2 only after NextStep accepted the SMS code.
            Assert.Equal(2, find.StepIndex);
            find.Pwd = "found1";
            find.ConfirmPwd = "found1";
            Assert.False(find.DiffPwd);
            // The new password is submitted directly through SystemConfigService, using the values
            // the view model now holds.
            Assert.True(SystemConfigService.UpdateFindPwd(find.PhoneNumber, find.SmsCode, find.Pwd, anonymous).Result);
            // The old password must stop working once the found one is set.
            Assert.False(LoginService.Login(phone, "secret1", anonymous).Success);
            var token = new BasicParam { UserToken = "Bearer " + LoginService.Login(phone, "found1", anonymous).Result.Token };

            // UpdatePwdPage, likewise.
            GlobalContext.Current.BasicParam.UserToken = token.UserToken;
            var change = new ViewModel.UpdatePwdViewModel();
            change.LoadCommand.Execute(null);
            change.SendSmsCommand.Execute(null);
            // ConfirmEnabled turns true once a code has been requested.
            Assert.True(change.ConfirmEnabled);
            change.SmsCode = fixture.Server.SmsCode(phone);
            change.Pwd = "bysms1";
            change.ConfirmPwd = "bysms1";
            Assert.False(change.DiffPwd);
            // A wrong code is refused before the right one is used, so the later success shows
            // that the code is checked.
            Assert.False(SystemConfigService.UpdatePwd("bad", change.Pwd, token).Success);
            Assert.True(SystemConfigService.UpdatePwd(change.SmsCode, change.Pwd, token).Result);
            // The old password passed here is the one just set by SMS, which shows that change
            // took effect.
            Assert.True(SystemConfigService.ModifyPassword("bysms1", "byold1", token).Success);
            Assert.True(LoginService.Login(phone, "byold1", anonymous).Success);
        }

        [Fact]
        public void SearchFiltersStudiosAndPages()
        {
            // Thirteen studios of photo type 2 priced 10 to 22, plus one of type 1 whose name
            // shares the keyword, so only the type filter keeps it out.
            for (int i = 0; i < 13; i++) { Studio("检索" + i, 2, 10 + i); }
            Studio("检索其它", 1, 20);

            // Thirteen studios match and a page holds 12, so the page with index 1, the second
            // page, holds the one left over, 13 − 12 = 1.
            var page2 = PhotoStudioService.GetStudioByMainPage(10, null, "检索", 2, 1, new BasicParam()).Result;
            Assert.Equal(13, page2.TotalCount);
            Assert.Equal(12, page2.MaxResultCount);
            Assert.Single(page2.Items);
            // The second argument caps the price: of the type-2 studios, only those priced 10 and
            // 11 pass, and the type-1 studio at 20 fails on type and on price.
            var cheap = PhotoStudioService.GetStudioByMainPage(null, 11, "检索", 2, 0, new BasicParam()).Result;
            Assert.Equal(new[] { 10.0, 11.0 }, cheap.Items.Select(s => s.Price).OrderBy(p => p));
        }

        [Fact]
        public void FavouritesAreAddedListedAndRemoved()
        {
            var photographer = Register(fixture, UserType.影楼, NewPhone());
            var studio = Studio("收藏的工作室", 3, 6);
            // The favourite calls take the numeric id, not the token, so it is derived from the
            // studio's Code.
            long studioId = IdOf(studio);

            Assert.True(PhotoStudioService.CollectStudio(studioId, photographer).Success);
            var favourites = PhotoStudioService.GetFavoriteStudio(0, 0, photographer).Result;
            Assert.Equal("收藏的工作室", Assert.Single(favourites.Items).Name);
            // With a single favourite, a call with 1 as the first argument lists nothing.
            Assert.Empty(PhotoStudioService.GetFavoriteStudio(1, 0, photographer).Result.Items);
            Assert.True(PhotoStudioService.RemoveStudio(studioId, photographer).Success);
            Assert.Empty(PhotoStudioService.GetFavoriteStudio(0, 0, photographer).Result.Items);
            // Removing a favourite that is already gone fails.
            Assert.False(PhotoStudioService.RemoveStudio(studioId, photographer).Success);
        }

        /// <summary>
        /// Price 10 × quantity 2 plus a design requirement of 5 × 4 gives 20 + 20 = 40, the
        /// OrderTotal the order test expects.
        /// </summary>
        public static ApiResponse<OrderCreateResult> NewOrder(BasicParam photographer, long studioId, string name)
        {
            var order = new CreateOrder { name = name, timeRequireId = 1, studioId = studioId, price = 10, quantity = 2, photoTypeId = 1, remark = "肤色自然" };
            order.processRequire.Add(new ProcessRequireInput { processRequireId = 1 });
            order.designRequire.Add(new DesignRequireInput { requireId = 1, price = 5, quantity = 4, fields = new List<DesignRequireFieldInput>() });
            return OrderService.CreateOrder(order, photographer);
        }

        [Fact]
        public void CreatedOrderIsFoundDetailedAndCounted()
        {
            var photographer = Register(fixture, UserType.影楼, NewPhone());
            var studio = Studio("接单工作室", 1, 10);
            var created = NewOrder(photographer, IdOf(studio), "婚纱一组");
            Assert.True(created.Success, created.Error?.Message);
            Assert.Equal(40m, created.Result.OrderTotal);
            // Creating an order also creates a first chat message, whose Guid the detail view must
            // show.
            Assert.NotNull(created.Result.Message.Guid);

            var uploading = OrderService.SearchOrder(0, "婚纱", "", "", 0, 10, photographer).Result;
            var listed = Assert.Single(uploading.Items);
            Assert.Equal(created.Result.OrderGuid, listed.Guid);
            // A fresh order offers only the button with id 1.
            Assert.Equal(new[] { 1 }, listed.ButtonVisibility.Select(b => b.Id));
            // The studio the order was placed with sees none of it in this listing.
            Assert.Empty(OrderService.SearchOrder(null, "", "", "", 0, 10, studio).Result.Items);

            var detail = OrderService.GetOrderDetail(listed.Guid, photographer).Result;
            Assert.Equal("肤色自然", detail.Remark);
            Assert.Equal(1, Assert.Single(detail.ProcessRequire).ProcessRequireId);
            // The chat holds exactly the message returned at creation.
            Assert.Equal(created.Result.Message.Guid, Assert.Single(detail.Chat).Guid);
            Assert.NotNull(detail.PhotoRequire);

            var count = OrderService.GetOrderCount(photographer).Result;
            Assert.Equal(1, count.AllCount);
            Assert.Equal(1, count.Count0);
            // Clearing counter 0 resets Count0 to zero; AllCount is not checked after it.
            Assert.True(OrderService.ClearOrderCount(0, photographer).Success);
            Assert.Equal(0, OrderService.GetOrderCount(photographer).Result.Count0);
            // The back time for time requirement 2 must parse as a date more than 23 hours ahead.
            Assert.True(DateTime.Parse(OrderService.GetBackTime(2, photographer).Result) > DateTime.Now.AddHours(23));
        }

        [Fact]
        public void RechargeBillStaysUnpaidUntilThePaymentServiceSaysSo()
        {
            var photographer = Register(fixture, UserType.影楼, NewPhone());
            // Asking to recharge only creates a bill with a QR code; nothing is credited yet.
            var bill = PhotoGrapherService.Recharge(100, photographer).Result;
            Assert.False(string.IsNullOrEmpty(bill.QrCode));
            Assert.Equal("待支付", Assert.Single(PhotoGrapherService.GetRechargeRecordList(0, 10, photographer).Result.Items).OrderStatus);
            Assert.Equal(0, PhotoGrapherService.GetPhotoGrapherInfo(photographer).Result.Balance);
            Assert.Equal(0, PhotoGrapherService.GetAccountRecordList(0, 10, photographer).Result.TotalCount);

            // Stands in for the payment service confirming the bill; only after this do the
            // balance and the account record change.
            fixture.Server.MarkPaid(bill.FlowNumber);
            Assert.Equal(100, PhotoGrapherService.GetPhotoGrapherInfo(photographer).Result.Balance);
            // A record of TypeId 1 falls in today's range, while a range starting tomorrow finds
            // nothing.
            Assert.Equal(1, Assert.Single(PhotoGrapherService.GetAccountRecordList(0, 10, photographer, DateTime.Today, DateTime.Today).Result.Items).TypeId);
            Assert.Empty(PhotoGrapherService.GetAccountRecordList(0, 10, photographer, DateTime.Today.AddDays(1)).Result.Items);
        }

        [Fact]
        public void WithdrawalNeedsACodeAndTheBalance()
        {
            var studio = Register(fixture, UserType.工作室, NewPhone());
            // With no code requested, the code check fails before the balance is looked at.
            Assert.Equal("验证码错误", PhotoStudioService.Withdrawal(50, "", studio).Error.Message);
            Assert.True(PhotoStudioService.SendWithdrawalSms(studio).Result);
            var phone = PhotoStudioService.GetPhotoStudioInfo(studio).Result.PhoneNumber;
            // With a valid code, the request is refused for insufficient balance.
            Assert.Equal("可用余额不足", PhotoStudioService.Withdrawal(50, fixture.Server.SmsCode(phone), studio).Error.Message);
            // Refused withdrawals leave no entry in the list.
            Assert.Empty(PhotoStudioService.GetWithdrawList(0, 10, studio).Result.Items);
        }

        [Fact]
        public void ProductUpdatesWithinItsPriceRangeAndRefreshesRunOut()
        {
            var studio = Register(fixture, UserType.工作室, NewPhone());
            var product = PhotoStudioService.GetPhotoStudioProduct(studio).Result.First();
            // A new product starts with the server's full daily quota of refreshes.
            Assert.Equal(BackendServerRefreshes, product.RefreshCount);
            product.Price = product.MaximumPrice.Value + 1;
            // One above MaximumPrice is refused, while MinimumPrice with a description and Status
            // 2 is accepted.
            Assert.False(PhotoStudioService.SavePhotoStudioProduct(product, studio).Success);
            product.Price = product.MinimumPrice.Value;
            product.Description = "二十字以上的产品介绍，二十字以上的产品介绍";
            product.Status = 2;
            Assert.True(PhotoStudioService.SavePhotoStudioProduct(product, studio).Success);
            Assert.Equal(2, PhotoStudioService.GetPhotoStudioProduct(studio).Result.First(p => p.Id == product.Id).Status);

            // Each refresh answers the number left, counting down to 0; with a quota of 3 the
            // answers are 2, 1 and 0, and the fourth call fails with the used-up message.
            for (int left = BackendServerRefreshes - 1; left >= 0; left--)
            {
                Assert.Equal(left, PhotoStudioService.RefreshProduct(product.Id, studio).Result.Value);
            }
            Assert.Equal("今日刷新次数已用完", PhotoStudioService.RefreshProduct(product.Id, studio).Error.Message);
        }

        /// <summary>
        /// Read from the server's constant, so the test follows any change to the quota.
        /// </summary>
        const int BackendServerRefreshes = VallevikServer.BackendServer.DailyRefreshes;
    }
}
