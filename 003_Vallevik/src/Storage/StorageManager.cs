using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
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
            job.OnJobSuccess += sender =>
            {
                Jobs.Remove(sender.OrderGuid ?? sender.Key);
                OnUiThread(() => ListOf(sender).Remove(sender));
                Save();
            };
            OnUiThread(() => ListOf(job).Add(job));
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
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}
