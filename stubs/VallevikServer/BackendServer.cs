// Stand-in for the Vallevik backend: an HttpListener server bound to 127.0.0.1. It serves the
// local object store (CloudSdk.LocalObjectStore) for downloads: HEAD answers the length, GET the
// object, and "Range: bytes=a-" the rest from a with 206.
using CloudSdk;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace VallevikServer
{
    public class BackendServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Address { get; }

        public BackendServer(int port)
        {
            Address = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Address + "/");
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
            var response = context.Response;
            try
            {
                ServeObject(context.Request, response);
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, context.Request.Url, ex.Message);
                try { response.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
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
