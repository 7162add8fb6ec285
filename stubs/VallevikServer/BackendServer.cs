// Stand-in for the Vallevik backend: an HttpListener server bound to 127.0.0.1, written from the
// client's callers. API calls are POST /api/services/app/<service>/<method> with a JSON body and
// answer the envelope {success, result, error{message}, unAuthorizedRequest}; names are matched
// case-insensitively. State lives in memory; lookup lists come from data.json beside the program.
// It also serves the local object store (CloudSdk.LocalObjectStore) for downloads (HEAD, GET and
// "Range: bytes=a-"), the studio page, a bill's payment page and the user agreement page.
using CloudSdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace VallevikServer
{
    /// <summary>A refusal that the client shows as the error message.</summary>
    public class ApiException : Exception
    {
        public ApiException(string message) : base(message) { }
    }

    public partial class BackendServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<Call, object>> api = new Dictionary<string, Func<Call, object>>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> anonymous = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly object sync = new object();
        private static readonly JsonSerializerSettings json = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        public string Address { get; }

        public BackendServer(int port)
        {
            Address = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Address + "/");
            Data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), Encoding.UTF8));
            RegisterAccounts();
            RegisterStudios();
            RegisterMoney();
            RegisterOrders();
        }

        /// <summary>One API call: its body and the signed-in caller, if any.</summary>
        public class Call
        {
            public JObject Body;
            public User User;

            public JToken this[string name] => Body.GetValue(name, StringComparison.OrdinalIgnoreCase);
            public string Str(string name) => this[name]?.Type == JTokenType.Null ? null : (string)this[name];
            public long Long(string name) => this[name] == null || this[name].Type == JTokenType.Null ? 0 : (long)this[name];
            public int Int(string name) => (int)Long(name);
            public double Dbl(string name) => this[name] == null || this[name].Type == JTokenType.Null ? 0 : (double)this[name];
            public bool Bool(string name) => this[name] != null && this[name].Type == JTokenType.Boolean && (bool)this[name];
            public int? IntOrNull(string name) => this[name] == null || this[name].Type == JTokenType.Null ? (int?)null : (int)this[name];
        }

        void On(string path, Func<Call, object> handler, bool anonymousCall = false)
        {
            api[path] = handler;
            if (anonymousCall) { anonymous.Add(path); }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url.AbsolutePath;
                if (request.HttpMethod == "POST" && path.StartsWith("/api/services/app/", StringComparison.OrdinalIgnoreCase))
                {
                    HandleApi(path.Substring("/api/services/app/".Length), request, response);
                }
                else if (path.Equals("/studio", StringComparison.OrdinalIgnoreCase))
                {
                    WriteText(response, 200, "text/html", StudioPage(request.QueryString["guid"]));
                }
                else if (path.Equals("/pay", StringComparison.OrdinalIgnoreCase))
                {
                    WriteText(response, 200, "text/html", PayPage(request.QueryString["flowNumber"]));
                }
                else if (path.Equals("/agreement", StringComparison.OrdinalIgnoreCase))
                {
                    WriteText(response, 200, "text/html", "<html><head><meta charset=\"utf-8\"></head><body>" + (string)Data["agreement"] + "</body></html>");
                }
                else
                {
                    ServeObject(request, response);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0} {1}: {2}", request.HttpMethod, request.Url, ex);
                try { response.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        void HandleApi(string route, HttpListenerRequest request, HttpListenerResponse response)
        {
            var text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            var call = new Call { Body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text) };
            var token = request.Headers["Authorization"];
            lock (sync)
            {
                Func<Call, object> handler;
                if (!api.TryGetValue(route, out handler))
                {
                    Answer(response, 404, new { success = false, error = new { message = "未知接口：" + route } });
                    return;
                }
                if (token != null && token.StartsWith("Bearer ")) { tokens.TryGetValue(token.Substring(7), out call.User); }
                if (call.User == null && !anonymous.Contains(route))
                {
                    Answer(response, 401, new { success = false, unAuthorizedRequest = true, error = new { message = "请先登录" } });
                    return;
                }
                try
                {
                    Answer(response, 200, new { success = true, result = handler(call) });
                }
                catch (ApiException ex)
                {
                    Answer(response, 500, new { success = false, error = new { message = ex.Message } });
                }
            }
        }

        static void Answer(HttpListenerResponse response, int status, object envelope)
        {
            WriteText(response, status, "application/json", JsonConvert.SerializeObject(envelope, json));
        }

        static void WriteText(HttpListenerResponse response, int status, string contentType, string text)
        {
            var data = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }

        /// <summary>/bucket/key of the object store.</summary>
        void ServeObject(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
            int slash = path.IndexOf('/');
            var file = slash > 0 ? LocalObjectStore.ObjectPath(path.Substring(0, slash), path.Substring(slash + 1)) : null;
            if (file == null || path.Contains("..") || !File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                long start = 0;
                var range = request.Headers["Range"];
                if (range != null && range.StartsWith("bytes="))
                {
                    start = long.Parse(range.Substring(6).Split('-')[0]);
                    if (start >= stream.Length)
                    {
                        response.StatusCode = 416;
                        return;
                    }
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, stream.Length - 1, stream.Length));
                }
                response.ContentLength64 = stream.Length - start;
                if (request.HttpMethod == "HEAD") { return; }
                stream.Seek(start, SeekOrigin.Begin);
                stream.CopyTo(response.OutputStream);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
