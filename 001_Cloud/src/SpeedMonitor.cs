using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cloud
{
    /// <summary>
    /// 速度监视器
    /// </summary>
    public class SpeedMonitor
    {
        public delegate void SpeedEventHandler(double speed, double lessTime);
        /// <summary>
        /// 步进时间
        /// </summary>
        private int stepTime;
        /// <summary>
        /// 监听状态
        /// </summary>
        private bool monitorStatus;
        /// <summary>
        /// 最后位置
        /// </summary>
        private long lastOffset;
        /// <summary>
        /// 当前位置
        /// </summary>
        private long currentOffset;
        /// <summary>
        /// 总大小
        /// </summary>
        private long totalSize;
        /// <summary>
        /// 当前速度
        /// </summary>
        private double speed;
        /// <summary>
        /// 剩余时间
        /// </summary>
        private double lessTime;
        /// <summary>
        /// 线程锁对象
        /// </summary>
        private Object _lock;
        /// <summary>
        /// 第几次开启，旧的监听循环据此退出
        /// </summary>
        private int generation;
        public event SpeedEventHandler OnSpeedChanged;

        /// <summary>
        /// 监视器构造
        /// </summary>
        /// <param name="stepTime">监听步进时间(单位：毫秒，默认2000毫秒)</param>
        public SpeedMonitor(int stepTime = 2000)
        {
            this.lastOffset = this.currentOffset = 0;
            this.stepTime = stepTime;
            this.monitorStatus = false;
            this._lock = new Object();
        }
        ~SpeedMonitor()
        {
            this.monitorStatus = false;
            this._lock = null;
        }
        /// <summary>
        /// 开启监视器
        /// </summary>
        public void StartMonitor(long lastOffset = 0, long totalSize = 0)
        {
            // Without a subscriber the monitor never starts, so no background loop runs.
            if (OnSpeedChanged == null) { return; }
            currentOffset = this.lastOffset = lastOffset;
            this.totalSize = totalSize;
            monitorStatus = true;
            // The loop runs on a pool thread until StopMonitor is called, or until a later start
            // replaces it.
            var mine = ++generation;
            Task.Factory.StartNew(() => Monitor(mine));
        }
        /// <summary>
        /// 关闭监视器
        /// </summary>
        public void StopMonitor()
        {
            monitorStatus = false;
        }


        private void Monitor(int mine)
        {
            while (monitorStatus && mine == generation)
            {
                Thread.Sleep(stepTime);
                lock (_lock)
                {
                    // Speed is bytes per second over one step, e.g. 4,000,000 bytes in 2000 ms
                    // gives 2,000,000 B/s.
                    speed = currentOffset == lastOffset ? 0 : Math.Abs(currentOffset - lastOffset) * 1.0 / (stepTime / 1000.0);
                    // Remaining seconds is -1 when the total is unknown or nothing moved in the
                    // last step.
                    lessTime = (totalSize == 0 || (speed) == 0) ? -1 : Math.Round((totalSize - currentOffset) / speed, 2);
                    // The event runs inside the lock, so a slow handler delays UpdateOffset
                    // callers.
                    this.OnSpeedChanged(speed, lessTime);
                    lastOffset = currentOffset;
                }
            }
        }
        /// <summary>
        /// 更新偏移量的值
        /// </summary>
        /// <param name="newOffset">新的位置</param>
        public void UpdateOffset(long newOffset)
        {
            lock (_lock)
            {
                currentOffset = newOffset;
            }
        }
    }
}
