using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Vallevik.Helper
{
    /// <summary>
    /// 实时搜索 延时触发类
    /// </summary>
    public class DelayTrigger
    {
        public Action<string> OnExecute;

        private int delayTime;
        private string currentKey;

        private bool canExecute;

        private bool isDelaying;

        public DelayTrigger(int delayTime = 500)
        {
            // Values under 500 ms are raised to 500.
            if (delayTime < 500)
            {
                delayTime = 500;
            }

            this.delayTime = delayTime;
        }

        public void SetKey(string key)
        {
            currentKey = key;

            // While a wait is in progress, a new key only resets canExecute, which makes the loop
            // sleep one more round.
            if (isDelaying)
            {
                canExecute = false;
                return;
            }

            // Set before the task starts, so a second key right after this one joins this wait.
            isDelaying = true;
            Task.Factory.StartNew(() =>
            {
                do
                {
                    canExecute = true;
                    Thread.Sleep(delayTime);
                } while (!canExecute);

                // Cleared before the callback takes the key, so a later key starts a new wait.
                isDelaying = false;

                // The callback runs on the UI dispatcher with the key current at that moment. It
                // needs Application.Current.
                Application.Current.Dispatcher.BeginInvoke(OnExecute, currentKey);
            });
        }
    }
}
