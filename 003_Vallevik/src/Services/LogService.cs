/*
 * Sends click counts and error reports to the backend's log endpoints with the signed-in user's
 * token, returning failures as ApiResponse values.
 */
using Vallevik.Model;

namespace Vallevik.Services
{
    public class LogService
    {
        /// <summary>
        /// Click counts per control, as JSON.
        /// </summary>
        public static ApiResponse SendClickReport(string json)
        {
            // The JSON travels as the string field Data, encoded again inside the body.
            return HttpService.GetResponse("/api/services/app/log/SendClickReport", new { Data = json }, GlobalContext.Current.BasicParam);
        }

        public static ApiResponse SendErrorReport(string title, string text)
        {
            return HttpService.GetResponse("/api/services/app/log/SendErrorReport", new { Title = title, Text = text }, GlobalContext.Current.BasicParam);
        }
    }
}
