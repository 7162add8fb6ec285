/*
 * Checks the HTTP service layer and local settings storage without the shared server. OneAnswer
 * stands up a one-shot listener, points GlobalContext.ServerAddress at it and records the single
 * request it gets, so each test can check both what the client sent and how it turned the canned
 * answer into a response object. The assembly attribute below runs all tests one at a time, since
 * these tests and the server-collection tests all rewrite the same static GlobalContext settings.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Vallevik.Helper;
using Vallevik.Model;
using Vallevik.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Vallevik.Tests
{
    /// <summary>
    /// Each test runs against its own OneAnswer listener or an unused port, not the fixture's
    /// server.
    /// </summary>
    public class ServiceLayerTests
    {
        /// <summary>Answers one request with the given status and body, and keeps what it received.</summary>
        class OneAnswer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Filled by the listener callback before the response is written, so they are set once
            /// the client has read the answer.
            /// </summary>
            public string Path, Body, Authorization;

            public OneAnswer(int status, string body)
            {
                // The HTTP listener binds a port FreePort found free, and the global server
                // address is switched to it, so every service call until the next change goes
                // here.
                var port = FreePort();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                GlobalContext.ServerAddress = "http://127.0.0.1:" + port;
                // Only one BeginGetContext is issued, so the listener serves exactly one request
                // and any later request is not answered.
                listener.BeginGetContext(ar =>
                {
                    var context = listener.EndGetContext(ar);
                    Path = context.Request.Url.AbsolutePath;
                    Authorization = context.Request.Headers["Authorization"];
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    var data = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }, null);
            }

            /// <summary>
            /// Closing the listener frees the port after the test.
            /// </summary>
            public void Dispose() { listener.Close(); }
        }

        internal static int FreePort()
        {
            // Binding port 0 lets the system pick a free port, which is read back and released at
            // once so the caller can bind it next.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void HttpServicePostsJsonWithTheTokenAndReadsTheResult()
        {
            using (var server = new OneAnswer(200, "{\"success\":true,\"result\":{\"uploadToken\":\"t1\",\"domain\":\"d1\"}}"))
            {
                var response = FileService.GetQiniuInfo(new BasicParam { UserToken = "Bearer abc" });

                Assert.True(response.Success);
                Assert.Equal("t1", response.Result.UploadToken);
                // The call goes to the GetQiniuInfo path with the token sent as the Authorization
                // header unchanged, and a call without input posts an empty JSON object.
                Assert.Equal("/api/services/app/file/GetQiniuInfo", server.Path);
                Assert.Equal("Bearer abc", server.Authorization);
                Assert.Equal("{}", server.Body);
            }
        }

        [Fact]
        public void HttpServiceTurnsEveryFailureIntoAnErrorMessage()
        {
            // Three failures each come back as Success false with a message: an error body on
            // status 500, whose message is passed through, a non-JSON body on 502, and no listener
            // at all.
            using (new OneAnswer(500, "{\"success\":false,\"error\":{\"message\":\"手机号已注册\"}}"))
            {
                var response = RegisterService.SendSmsCode(Enums.UserType.影楼, "13800000000", new BasicParam());
                Assert.False(response.Success);
                Assert.Equal("手机号已注册", response.Error.Message);
            }
            using (new OneAnswer(502, "<html>bad gateway</html>"))
            {
                Assert.False(string.IsNullOrEmpty(LoginService.Login("a", "b", new BasicParam()).Error.Message));
            }
            // Nothing listens on a freshly freed port, so the connection itself fails.
            GlobalContext.ServerAddress = "http://127.0.0.1:" + FreePort();
            var unreachable = PhotoGrapherService.GetPhotoGrapherInfo(new BasicParam());
            Assert.False(unreachable.Success);
            Assert.False(string.IsNullOrEmpty(unreachable.Error.Message));
        }

        [Fact]
        public void HttpServiceSendsUnauthorizedOnAnUnauthorisedAnswer()
        {
            int heard = 0;
            var recipient = new object();
            // Messages sent with the token "unauthorized" are counted; the recipient object lets
            // the finally block remove exactly this registration so later tests are not counted.
            Messenger.Default.Register<string>(recipient, "unauthorized", _ => Interlocked.Increment(ref heard));
            try
            {
                using (new OneAnswer(401, "{\"success\":false,\"unAuthorizedRequest\":true,\"error\":{\"message\":\"请先登录\"}}"))
                {
                    var response = OrderService.GetOrderCount(new BasicParam());
                    Assert.False(response.Success);
                    Assert.Equal("请先登录", response.Error.Message);
                }
                // A 401 answer sends the message once while still returning the body's error
                // message.
                Assert.Equal(1, heard);
            }
            finally
            {
                Messenger.Default.Unregister(recipient);
            }
        }

        [Fact]
        public void SettingsSurviveASaveAndALoad()
        {
            // A fresh config root means no settings exist yet, so the first load has no default
            // user name.
            GlobalContext.ConfigRootPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vallevik-config-" + Guid.NewGuid().ToString("N"));
            var system = SystemConfigModel.Load();
            Assert.Null(system.DefaultUserName);
            system.DefaultUserName = "13800000000";
            // The password is stored through Encrypt and must come back through Decrypt after a
            // save and a load.
            system.Password = StringHelper.Encrypt("secret");
            system.Save();
            var systemAgain = SystemConfigModel.Load();
            Assert.Equal("13800000000", systemAgain.DefaultUserName);
            Assert.Equal("secret", StringHelper.Decrypt(systemAgain.Password));

            var user = ConfigModel.Load("13800000000");
            // Loading a user's settings for the first time creates its order folder.
            Assert.True(Directory.Exists(user.OrderFileRootPath));
            user.Price = 12.5;
            user.OrderFileRootPath = System.IO.Path.GetTempPath();
            user.Save();
            var userAgain = ConfigModel.Load("13800000000");
            Assert.Equal(12.5, userAgain.Price);
            Assert.Equal(System.IO.Path.GetTempPath(), userAgain.OrderFileRootPath);
            // Another phone number gets a different default order folder.
            Assert.NotEqual(userAgain.OrderFileRootPath, ConfigModel.Load("13900000000").OrderFileRootPath);

            // 打开工作目录 leaves a folder that is gone alone.
            GlobalContext.Current.UserConfig = userAgain;
            userAgain.OrderFileRootPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vallevik-gone-" + Guid.NewGuid().ToString("N"));
            // The folder was never created; the test passes as long as executing the command does
            // not throw.
            new ViewModel.UserPages.SystemSettingPageViewModel().OpenWorkDirCommand.Execute(null);
        }
    }
}
