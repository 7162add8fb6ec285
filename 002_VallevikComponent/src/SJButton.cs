using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Vallevik.Component
{
    /// <summary>
    /// The program's button. Wait() starts the SMS resend countdown: the button stays disabled,
    /// counting the seconds down in its content, then comes back as it was.
    /// </summary>
    public class SJButton : Button
    {
        public void Wait(int seconds = 60)
        {
            var content = Content;
            int left = seconds;
            IsEnabled = false;
            Content = string.Format("{0}秒后重发", left);
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (s, e) =>
            {
                if (--left > 0)
                {
                    Content = string.Format("{0}秒后重发", left);
                    return;
                }
                timer.Stop();
                Content = content;
                IsEnabled = true;
            };
            timer.Start();
        }
    }
}
