/*
 * Browses a tree of folders and files handed over by Init. TopSourceList holds the top level, and
 * CurrentLevelFolder marks the open folder, with null meaning the top. Every assignment to
 * CurrentLevelFolder refills FileList with that level's items on the UI thread. OpenFolder and
 * GoBackLevel move down and up by assigning it, OpenPreview hands the shown level's files to the
 * preview, and GetRepairItems walks the whole tree. Init must run before Load, and UnLoad empties
 * all of it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using Vallevik.Model.Api_Entites;
using Vallevik.Model.FileModel;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows;

namespace Vallevik.ViewModel
{
    public class FileListViewModel : BaseViewModel
    {
        private FolderTask currentLevelFolder;
        private bool isTopFolder;
        private string title;

        public ICommand OpenPreviewCommand { get; set; }

        public ICommand OpenFolderCommand { get; set; }
        public ICommand GoBackLevelCommand { get; set; }
        /// <summary>
        /// The view's list for the current level, rebuilt from nothing on each folder change, so
        /// items added to it directly are lost on the next move.
        /// </summary>
        public IList<BaseTaskInfo> FileList { get; set; }
        public IList<BaseTaskInfo> TopSourceList { get; set; }
        public FolderTask CurrentLevelFolder
        {
            get { return currentLevelFolder; }
            set
            {
                currentLevelFolder = value;
                RaisePropertyChanged("CurrentLevelFolder");
                // A refill is queued on every assignment, including one that sets the same folder
                // again.
                OnCurrentLevelFolderChanged();
            }
        }
        public bool IsTopFolder
        {
            get { return isTopFolder; }
            set
            {
                isTopFolder = value;
                RaisePropertyChanged("IsTopFolder");
            }
        }
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        public FileListViewModel()
        {
            FileList = new ObservableCollection<BaseTaskInfo>();
            TopSourceList = new ObservableCollection<BaseTaskInfo>();
            OpenFolderCommand = new RelayCommand<FolderTask>(OpenFolder);
            GoBackLevelCommand = new RelayCommand(GoBackLevel);
            OpenPreviewCommand = new RelayCommand<FileTask>(OpenPreview);
        }
        private void OpenFolder(FolderTask folder)
        {
            CurrentLevelFolder = folder;
        }
        private void GoBackLevel()
        {
            // Needs an open folder, because at the top CurrentLevelFolder is null and reading
            // Parent would throw. A Parent of null brings the view back to the top level.
            CurrentLevelFolder = CurrentLevelFolder.Parent;
        }
        private void OnCurrentLevelFolderChanged()
        {
            // The queued action reads CurrentLevelFolder when it runs, not when it was queued. If
            // several changes come quickly, each refill shows the latest folder.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FileList.Clear();
                    IsTopFolder = CurrentLevelFolder == null;
                    IList<BaseTaskInfo> sourceList;
                    if (!IsTopFolder)
                    {
                        sourceList = CurrentLevelFolder.ChildList;
                    }
                    else
                    {
                        sourceList = TopSourceList;
                    }
                    foreach (BaseTaskInfo item in sourceList)
                    {
                        FileList.Add(item);
                    }
                }));
        }
        /// <summary>
        /// Previews the photos of the level shown, from the one chosen; marks may be drawn on them
        /// for a repair.
        /// </summary>
        private void OpenPreview(FileTask fileTask)
        {
            // Only FileTask items are passed, so folders are skipped, and the chosen file is
            // passed as the starting one.
            var files = FileList.OfType<FileTask>().ToList();
            GlobalContext.Current.VM.Preview.SetFileList(fileTask, files, true);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(null, "openPreview");
        }

        /// <summary>
        /// The photos of the whole tree that carry marks, as a repair request sends them.
        /// </summary>
        public List<BackRepairItemInput> GetRepairItems()
        {
            var items = new List<BackRepairItemInput>();
            // A stack of item lists replaces recursion. Each folder's children are pushed and
            // visited after the current list, so the result does not follow display order.
            var folders = new Stack<IEnumerable<BaseTaskInfo>>();
            folders.Push(TopSourceList);
            while (folders.Count > 0)
            {
                foreach (var item in folders.Pop())
                {
                    var file = item as FileTask;
                    if (file == null)
                    {
                        // Any item that is not a FileTask is cast to FolderTask, so any other
                        // BaseTaskInfo type would throw here.
                        folders.Push(((FolderTask)item).ChildList);
                    }
                    else if (file.ImageTag != null)
                    {
                        // The mark is ImageTag serialized to JSON with Json.NET. Photos without an
                        // ImageTag are left out.
                        items.Add(new BackRepairItemInput { originalImageId = file.PhotoId, mark = Newtonsoft.Json.JsonConvert.SerializeObject(file.ImageTag) });
                    }
                }
            }
            return items;
        }
        protected override void Load()
        {
            // Shows whatever TopSourceList holds at the current level, so Init has to fill it
            // before Load.
            OnCurrentLevelFolderChanged();
        }
        protected override void UnLoad()
        {
            TopSourceList.Clear();
            FileList.Clear();
            // This also queues a refill. With both lists already empty, that refill shows nothing.
            CurrentLevelFolder = null;
            Title = string.Empty;
        }
        /// <summary>
        /// Adds to TopSourceList without clearing it, so a second Init with no UnLoad in between
        /// keeps the earlier items as well.
        /// </summary>
        public void Init(IList<BaseTaskInfo> list, string _title)
        {
            Title = _title;
            foreach (BaseTaskInfo item in list)
            {
                TopSourceList.Add(item);
            }
        }
    }
}
