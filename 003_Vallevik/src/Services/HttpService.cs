/*
 * Sends every backend call as a synchronous JSON POST and turns the reply into an ApiResponse. The
 * typed GetResponse helpers all go through Post, which writes the body and reads the reply, even
 * from an error status. It then deserializes the envelope, reports an unauthorized reply over the
 * Messenger and fills in a message for any failure that lacks one. Every exception is logged and
 * returned as a failed response.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Vallevik.Model;

namespace Vallevik.Services
{
    /// <summary>
    /// Calls the backend: a POST of the body as JSON to ServerAddress + path, with the user's token.
    /// Callers read Error.Message unchecked, so a failure of any kind comes back as Success=false
    /// with a message, never as an exception. Synchronous, since it is called from the UI thread
    /// and from workers alike.
    /// </summary>
    public class HttpService
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(HttpService));

        public static ApiResponse<T> GetResponse<T>(string path, object body, BasicParam basicParam)
        {
            return Post<ApiResponse<T>>(path, body, basicParam);
        }

        public static ApiResponse GetResponse(string path, object body, BasicParam basicParam)
        {
            return Post<ApiResponse>(path, body, basicParam);
        }

        public static BoolApiResponse GetBoolResponse(string path, object body, BasicParam basicParam)
        {
            return Post<BoolApiResponse>(path, body, basicParam);
        }

        public static IntApiResponse GetIntResponse(string path, object body, BasicParam basicParam)
        {
            return Post<IntApiResponse>(path, body, basicParam);
        }

        public static StringApiResponse GetStringResponse(string path, object body, BasicParam basicParam)
        {
            return Post<StringApiResponse>(path, body, basicParam);
        }

        private static T Post<T>(string path, object body, BasicParam basicParam) where T : ApiResponse, new()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(GlobalContext.ServerAddress + path);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                // Allows 30 seconds for the whole request and for each read or write on its
                // streams.
                request.Timeout = request.ReadWriteTimeout = 30 * 1000;
                if (!string.IsNullOrEmpty(basicParam?.UserToken))
                {
                    request.Headers[HttpRequestHeader.Authorization] = basicParam.UserToken;
                }
                // A null body is sent as an empty JSON object.
                var data = Encoding.UTF8.GetBytes(body == null ? "{}" : JsonConvert.SerializeObject(body));
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse)
                {
                    // An error status may still carry the envelope with the server's message.
                    response = (HttpWebResponse)ex.Response;
                }
                string text;
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }

                // An empty reply body deserializes to null and becomes a new T with Success false,
                // so the status message below fills it in.
                var result = JsonConvert.DeserializeObject<T>(text) ?? new T();
                // Either a 401 status or the envelope's flag counts; the "unauthorized" message
                // goes out on the calling thread, whether a worker or the UI.
                if (response.StatusCode == HttpStatusCode.Unauthorized || result.UnAuthorizedRequest)
                {
                    result.Success = false;
                    Messenger.Default.Send(string.Empty, "unauthorized");
                }
                // Only a missing message is replaced: a 401 with an empty body ends as a failure
                // whose message holds 401 and the status description.
                if (!result.Success && string.IsNullOrEmpty(result.Error?.Message))
                {
                    result.Error = new ErrorInfo { Code = (int)response.StatusCode, Message = string.Format("服务器返回错误：{0} {1}", (int)response.StatusCode, response.StatusDescription) };
                }
                return result;
            }
            catch (Exception ex)
            {
                // Also reached by a WebException with no HTTP response, such as a timeout or a
                // refused connection, and by a reply that does not parse as JSON.
                log.Error(path, ex);
                return new T { Success = false, Error = new ErrorInfo { Message = ex.Message } };
            }
        }
    }
}
