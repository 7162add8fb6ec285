/*
 * Runs the client's sign-in sequence against the shared server fixture and then checks what it
 * leaves behind. One test registers a photographer, pays a recharge through the fixture, loads the
 * service info, logs in, fills the session on GlobalContext.Current and saves the settings, then
 * reads them back. The other test fills a studio session, calls GlobalContext.Restart and checks
 * that the session is cleared, that a single "logout" message went out, and that the server
 * refuses the cleared token. Both tests change the process-wide GlobalContext.Current, and the
 * xUnit collection keeps them from running in parallel with the other server tests.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.IO;
using Vallevik.Helper;
using Vallevik.Model;
using Vallevik.Services;
using Xunit;
using static Vallevik.Model.Enums;

namespace Vallevik.Tests
{
    /// <summary>Signing in and out, as LoginViewModel and GlobalContext.Restart do it.</summary>
    [Collection("server")]
    public class AccountTests
    {
        private readonly ServerFixture fixture;

        public AccountTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new instance for each test, so this runs before every test in the
            // class.
            fixture.UseAsClient();
        }

        [Fact]
        public void LoginChainFillsTheSessionAndSavesTheSettings()
        {
            var phone = BackendTests.NewPhone();
            var bill = PhotoGrapherService.Recharge(88, BackendTests.Register(fixture, UserType.影楼, phone, "pw123456")).Result;
            // The bill is paid before login so that the server already holds a balance of 88 when
            // the client reads the profile.
            fixture.Server.MarkPaid(bill.FlowNumber);
            var context = GlobalContext.Current;
            context.ServiceInfo = SystemConfigService.GetServiceInfo(context.BasicParam).Result;
            Assert.Equal("欢迎使用星河修图", context.ServiceInfo.Welcome);
            Assert.Equal("专业修图，准时回件", context.ServiceInfo.Slogan);
            context.SystemConfig = SystemConfigModel.Load();

            var login = LoginService.Login(phone, "pw123456", context.BasicParam);
            Assert.True(login.Success);
            context.UserConfig = ConfigModel.Load(phone);
            context.Customer = login.Result.Customer;
            context.BasicParam.UserToken = string.Format("Bearer {0}", login.Result.Token);
            context.CustomerInfo = PhotoGrapherService.GetPhotoGrapherInfo(context.BasicParam).Result;
            // Zeroed on purpose: the later check for 88 can only pass if RefreshBalance fetched
            // the balance from the server again.
            context.CustomerInfo.Balance = 0;
            context.QiniuInfo = FileService.GetQiniuInfo(context.BasicParam).Result;
            GlobalCommand.RefreshBalance();
            context.SystemConfig.DefaultUserName = phone;
            context.SystemConfig.Password = StringHelper.Encrypt("pw123456");
            context.SystemConfig.AutoLogin = true;
            context.SystemConfig.Save();

            Assert.Equal(88, context.CustomerInfo.Balance);
            Assert.StartsWith(fixture.Server.Address.Substring(7), context.QiniuInfo.Domain);
            Assert.False(string.IsNullOrEmpty(context.QiniuInfo.UploadToken));
            var saved = SystemConfigModel.Load();
            Assert.Equal(phone, saved.DefaultUserName);
            // The password was saved through Encrypt, so reading it back through Decrypt shows
            // that the stored value round-trips.
            Assert.Equal("pw123456", StringHelper.Decrypt(saved.Password));
            Assert.True(saved.AutoLogin);
        }

        [Fact]
        public void LogoutForgetsTheSignedInStateAndTellsTheMainWindow()
        {
            var context = GlobalContext.Current;
            context.BasicParam.UserToken = BackendTests.Register(fixture, UserType.工作室, BackendTests.NewPhone()).UserToken;
            context.CustomerInfo = PhotoStudioService.GetPhotoStudioInfo(context.BasicParam).Result;
            context.Customer = new Customer { TypeId = 2 };
            context.QiniuInfo = FileService.GetQiniuInfo(context.BasicParam).Result;
            int told = 0;
            // A plain object serves only as the recipient key, so it can be unregistered
            // afterwards without touching other listeners.
            var recipient = new object();
            Messenger.Default.Register<string>(recipient, "logout", p => told++);
            try
            {
                GlobalContext.Restart();
            }
            finally
            {
                // Messenger.Default is shared by the whole process, so the handler is removed even
                // if Restart throws, and later tests cannot bump the counter.
                Messenger.Default.Unregister(recipient);
            }

            Assert.Null(context.Customer);
            Assert.Null(context.CustomerInfo);
            Assert.Null(context.QiniuInfo);
            Assert.Null(context.UserConfig);
            Assert.Null(context.BasicParam.UserToken);
            Assert.Equal(1, told);
            // The server now rejects a call made with the cleared token.
            Assert.Equal("请先登录", PhotoStudioService.GetPhotoStudioInfo(context.BasicParam).Error.Message);
        }
    }
}
