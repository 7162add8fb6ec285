namespace Vallevik.Helper
{
    /// <summary>
    /// A queue of QueueTasks run by a fixed number of workers.
    /// </summary>
    public class QueueAsyncWorker
    {
        private readonly int workerCount;

        public QueueAsyncWorker(int workerCount)
        {
            this.workerCount = workerCount;
        }
    }
}
