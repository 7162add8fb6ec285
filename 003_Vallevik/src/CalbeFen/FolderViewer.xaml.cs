/*
 * Shows the VallevikFolder held in DataContext as a browsable tree, where the user can open
 * subfolders, go back, add files or folders by dialog or drag-and-drop, remove entries and open a
 * preview. The folder being shown is CurrentLevelFolder, and a stack records the way down from the
 * root. The Loaded handler pushes the root onto that stack and points filePanel's DataContext at
 * this control, so the click handlers depend on it having run first. Each add and remove acts on
 * the current level only, not on the root.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Vallevik.Component;
using Vallevik.Helper;
using Vallevik.Model.FileModel;
using Vallevik.Storage;

namespace Vallevik.CalbeFen
{
    /// <summary>
    /// FolderViewer.xaml 的交互逻辑
    /// </summary>
    public partial class FolderViewer : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// When false, a click on an image row does nothing; the constructor sets it to true.
        /// </summary>
        public bool CanPreview { get; set; }
        /// <summary>
        /// Passed unchanged to the dialog helpers and to the size checks in the drop handler.
        /// </summary>
        public long? MaxFileSize { get; set; }

        public VallevikFolder Folder
        {
            // Read from DataContext on each access; it is null when DataContext is not a
            // VallevikFolder.
            get { return DataContext as VallevikFolder; }
        }

        private VallevikFolder currentLevelFolder;
        public VallevikFolder CurrentLevelFolder
        {
            get { return currentLevelFolder; }
            // Raises PropertyChanged on every set, even for the same value, so bindings on
            // filePanel (whose DataContext is this control) re-read the current level.
            set
            {
                currentLevelFolder = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("CurrentLevelFolder"));
            }
        }
        public Window Owner { get; set; }

        // 文件路径
        Stack<VallevikFolder> path = new Stack<VallevikFolder>();

        public FolderViewer()
        {
            CanPreview = true;
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void BtnChooseFile_Click(object sender, RoutedEventArgs e)
        {
            var paths = FileDialogHelper.SelectMultiFile(string.Empty, GlobalContext.Current.ImgFilters, Owner, MaxFileSize);
            // A null result leaves the folder unchanged.
            if (paths == null) return;
            foreach (var path in paths)
            {
                CurrentLevelFolder.Add(path);
            }
            refreshDragTip();
        }
        private void BtnChooseFolder_Click(object sender, RoutedEventArgs e)
        {
            var paths = FileDialogHelper.SelectFolder(Owner, string.Empty, MaxFileSize);
            if (paths == null) return;
            foreach (var path in paths)
            {
                CurrentLevelFolder.Add(path);
            }
            refreshDragTip();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Drop is enabled only for writable folders; the dialog buttons are not gated here.
            CurrentLevelFolder = Folder;
            filePanel.DataContext = this;
            if(!Folder.Readonly)
            {
                fileScrollViewer.AllowDrop = true;
            }
            // Pushing the root makes it the bottom of the stack, which going back never pops.
            path.Push(CurrentLevelFolder);
        }

        private void FolderGridRow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var row = sender as Grid;
            var f = row.DataContext as VallevikFolder;
            CurrentLevelFolder = f;
            // The stack top now matches CurrentLevelFolder, which keeps going back in step.
            path.Push(f);
            btnGoback.Visibility = Visibility.Visible;
        }

        private void BtnGoback_Click(object sender, RoutedEventArgs e)
        {
            // Pops only while more than the root remains. For root>A>B, one click shows A and
            // keeps the button visible (count 2); a second click shows the root and collapses the
            // button (count 1).
            if (path.Count > 1)
            {
                path.Pop();
            }
            CurrentLevelFolder = path.Peek();
            btnGoback.Visibility = path.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnRemoveFolder_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries that row's folder as its DataContext.
            var f = (sender as SJButton).DataContext as VallevikFolder;
            CurrentLevelFolder.RemoveFolder(f);
            refreshDragTip();
        }
        private void BtnRemoveFile_Click(object sender, RoutedEventArgs e)
        {
            var ff = (sender as SJButton).DataContext as StorageFileInfo;
            CurrentLevelFolder.RemoveFile(ff);
            refreshDragTip();
        }

        private void ImgRow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!CanPreview) return;
            var f = (sender as Grid).DataContext as StorageFileInfo;
            // Rows without a URL, or not marked previewable, cannot start a preview.
            if (!f.CanPreview || string.IsNullOrEmpty(f.Url)) return;
            // 预览

            List<FileTask> list = new List<FileTask>();
            // Stays an empty task if no file in the list matches the clicked one by reference.
            FileTask selectFileTask = new FileTask();
            foreach (var ff in this.currentLevelFolder.Files)
            {
                if (!ff.CanPreview || string.IsNullOrEmpty(ff.Url)) continue;
                var url = ff.Url;
                var idx = ff.Url.IndexOf('?');
                // The query string is cut off before hashing, so "a.png?x=1" and "a.png?x=2" map
                // to the same temp file. A '?' at index 0 is not stripped because the test is idx
                // > 0.
                if (idx > 0)
                {
                    url = ff.Url.Substring(0, idx);
                }
                var tempPath = System.IO.Path.Combine(GlobalContext.Current.TempDirectory, StringHelper.HashQiniuUrl(url)) + ff.Extension;
                FileTask fileTask = new FileTask
                {
                    ThumbNailUrl = ff.Thumbnail,
                    Name = ff.Name,
                    FullPath = tempPath,
                    Url = ff.Url
                };
                list.Add(fileTask);
                if (ff == f)
                {
                    selectFileTask = fileTask;
                }
            }

            // The list is handed to the preview first, then the message asks for the preview to
            // open.
            GlobalContext.Current.VM.Preview.SetFileList(selectFileTask, list, false);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(null, "openPreview");
        }
        private void refreshDragTip()
        {
        }

        private void FileScrollViewer_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] paths = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);

                // Checks every dropped path before adding any, so one oversized file or folder
                // rejects the whole drop. Paths that are neither a file nor a directory pass both
                // checks.
                foreach (string path in paths)
                {
                    if (System.IO.File.Exists(path) && FileDialogHelper.FileIsTooLarge(Owner, new FileInfo(path), MaxFileSize))
                    {
                        return;
                    }
                    if (System.IO.Directory.Exists(path) && FileDialogHelper.IsTooLarge(Owner, new DirectoryInfo(path), MaxFileSize))
                    {
                        return;
                    }
                }

                // Added only after all paths have passed the size checks.
                foreach (string path in paths)
                {
                    CurrentLevelFolder.Add(path);
                }
            }
        }

        private void FilePanel_DragOver(object sender, DragEventArgs e)
        {
            Console.WriteLine("X");
        }

        private void FilePanel_DragEnter(object sender, DragEventArgs e)
        {
            Console.WriteLine("X2");
        }

        private void Border_Drop(object sender, DragEventArgs e)
        {
            Console.WriteLine("Border_Drop");
        }
    }
}
