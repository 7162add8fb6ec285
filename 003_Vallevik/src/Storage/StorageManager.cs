using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace Vallevik.Storage
{
    /// <summary>
    /// The running upload and download jobs, by order guid. Unfinished jobs are kept as JSON per
    /// user, so that they come back at the next login and can be retried.
    /// </summary>
    public class StorageManager
    {
        public static StorageManager Current { get; } = new StorageManager();

        /// <summary>
        /// The UI thread's dispatcher; none (changes made at once) where no WPF application runs.
        /// </summary>
        public static Func<Dispatcher> UiDispatcher = () => Application.Current?.Dispatcher;

        /// <summary>
        /// Bound by the transfer list, so changed on the UI thread.
        /// </summary>
        public ObservableCollection<Job> UploadJobs { get; } = new ObservableCollection<Job>();

        public ObservableCollection<Job> DownloadJobs { get; } = new ObservableCollection<Job>();

        public IDictionary<string, Job> Jobs { get; } = new ConcurrentDictionary<string, Job>();

        private string JobsPath => Path.Combine(GlobalContext.ConfigRootPath, GlobalContext.Current.Customer.PhoneNumber, "Jobs.json");

        /// <summary>
        /// After login: brings back the user's unfinished jobs, not started.
        /// </summary>
        public void Initialize()
        {
            if (Jobs.Count > 0 || !File.Exists(JobsPath))
            {
                return;
            }
            foreach (var job in JsonConvert.DeserializeObject<List<Job>>(File.ReadAllText(JobsPath, Encoding.UTF8)))
            {
                // Saved while it ran; it waits for 重试 now.
                job.StatusId = 0;
                Add(job);
            }
        }

        public void RunJob(Job job)
        {
            Add(job);
            Save();
            job.Start();
        }

        private void Add(Job job)
        {
            Jobs[job.OrderGuid ?? job.Key] = job;
            job.OnJobOneFileSuccess += (sender, task) => Save();
            job.OnJobSuccess += Remove;
            OnUiThread(() => ListOf(job).Add(job));
        }

        /// <summary>
        /// A finished job, or a cancelled upload (the backend has dropped it), leaves the list and
        /// the saved jobs.
        /// </summary>
        public void Remove(Job job)
        {
            Jobs.Remove(job.OrderGuid ?? job.Key);
            OnUiThread(() => ListOf(job).Remove(job));
            Save();
        }

        /// <summary>
        /// At sign-out: the jobs stop and are forgotten; they stay saved for that user's next login.
        /// </summary>
        public void Clear()
        {
            foreach (var job in Jobs.Values)
            {
                job.Cancel();
            }
            Jobs.Clear();
            OnUiThread(() =>
            {
                UploadJobs.Clear();
                DownloadJobs.Clear();
            });
        }

        private ObservableCollection<Job> ListOf(Job job) => job.Type == StorageType.Upload ? UploadJobs : DownloadJobs;

        private void Save()
        {
            if (GlobalContext.Current.Customer == null)
            {
                return;
            }
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(JobsPath));
                File.WriteAllText(JobsPath, JsonConvert.SerializeObject(Jobs.Values.ToList()), Encoding.UTF8);
            }
        }

        private static void OnUiThread(Action action)
        {
            var dispatcher = UiDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // The Delegate overload, which Mono's WindowsBase has too.
                dispatcher.Invoke((Delegate)action);
            }
        }
    }
}
