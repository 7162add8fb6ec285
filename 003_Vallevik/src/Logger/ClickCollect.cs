/*
 * Counts clicks per control id in a static dictionary and sends the counts as one JSON object
 * through LogService. Sending happens when Post is called, or every three hours from a timer that
 * the static constructor starts. The counts are kept until a send reports success.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Vallevik.Services;

namespace Vallevik.Logger
{
    public class ClickCollect
    {
        static Dictionary<string, int> cache = new Dictionary<string, int>();
        static Timer postTimer;
        static ClickCollect()
        {
            postTimer = new Timer();
            // 3 × 3600 × 1000 ms = 10,800,000 ms, which is three hours.
            postTimer.Interval = 3 * 3600 * 1000;
            postTimer.Tick += PostTimer_Tick;
            postTimer.Start();
        }

        private static void PostTimer_Tick(object sender, EventArgs e)
        {
            Post();
        }

        public static void Collect(string controlId)
        {
            if (cache.ContainsKey(controlId))
            {
                cache[controlId]++;
            }
            else
            {
                cache[controlId] = 1;
            }
        }

        public static void Post()
        {
            if(cache.Count == 0)
            {
                return;
            }
            string data = JsonConvert.SerializeObject(cache);
            try
            {
                var apiresult = LogService.SendClickReport(data);
                if (apiresult.Success)
                {
                    // The counts are cleared only on success. A failed or throwing send keeps
                    // them, so later clicks add to them and they are sent again next time.
                    cache.Clear();
                }
            }
            catch
            {

            }
        }
    }


}
