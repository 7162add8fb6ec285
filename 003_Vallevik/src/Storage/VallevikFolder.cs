/*
 * A bindable tree of a local folder. Each VallevikFolder holds its filtered files and its
 * subfolders, and after each change it makes it updates Size, FileCount and SmallFileCount through
 * RefreshSize. The path constructor scans the disk, Add inserts or replaces one file or folder,
 * and the Remove methods drop entries. ConvertToOrderFileInput turns the tree into the order
 * input. Only files whose lowercased extension is in GlobalContext.Current.Filters are taken in.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Vallevik.Core.Storage;
using Vallevik.Model.Api_Entites;

namespace Vallevik.Storage
{
    public class VallevikFolder: GalaSoft.MvvmLight.ViewModelBase
    {
        private ObservableCollection<StorageFileInfo> files = new ObservableCollection<StorageFileInfo>();
        /// <summary>
        /// Each setter raises PropertyChanged so that bound views update, even when the value has
        /// not changed.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }
        
        /// <summary>
        /// Total size of every file in this folder and in all of its subfolders, as summed by
        /// RefreshSize.
        /// </summary>
        public long Size
        {
            get
            {
                return size;
            }

            set
            {
                size = value;
                RaisePropertyChanged("Size");
            }
        }

        public int FileCount
        {
            get
            {
                return fileCount;
            }

            set
            {
                fileCount = value;
                RaisePropertyChanged("FileCount");
            }
        }

        public int SmallFileCount
        {
            get
            {
                return smallCount;
            }

            set
            {
                smallCount = value;
                RaisePropertyChanged("SmallFileCount");
            }
        }

        public ObservableCollection<StorageFileInfo> Files
        {
            get
            {
                return files;
            }

            // Replacing the collection raises Files but leaves the totals unchanged until the next
            // RefreshSize.
            set
            {
                files = value;
                RaisePropertyChanged("Files");
            }
        }

        private ObservableCollection<VallevikFolder> folders = new ObservableCollection<VallevikFolder>();
        public ObservableCollection<VallevikFolder> Folders
        {
            get
            {
                return folders;
            }

            set
            {
                folders = value;
                RaisePropertyChanged("Folders");
            }
        }


        private string name;
        private long size;
        private int fileCount;
        private string fullName;
        private bool isReadonly;
        /// <summary>
        /// 本目录下小于1M的文件数
        /// </summary>
        private int smallCount;

        /// <summary>
        /// Excluded from Json.NET serialization.
        /// </summary>
        [JsonIgnore]
        public bool Readonly
        {
            get
            {
                return isReadonly;
            }

            set
            {
                isReadonly = value;
                RaisePropertyChanged("Readonly");
                // Files and subfolders already scanned follow the folder.
                foreach (var f in files) f.Readonly = value;
                foreach (var d in folders) d.Readonly = value;
            }
        }

        public VallevikFolder()
        {
            
        }
        /// <summary>
        /// Scans the whole subtree at once, since each subdirectory builds its own VallevikFolder
        /// recursively.
        /// </summary>
        public VallevikFolder(string path)
        {
            var dir = new DirectoryInfo(path);
            this.name = dir.Name;
            this.fullName = path;
            // FileInfo.Extension includes the leading dot, so ".JPG" becomes ".jpg" before the
            // lookup. Files of other types are skipped.
            var fileInfos = dir.GetFiles().Where(f => GlobalContext.Current.Filters.Contains(f.Extension.ToLower())).ToList();
            foreach (var item in fileInfos)
            {
                // Children take the folder's current Readonly value. A later change reaches them
                // through the Readonly setter.
                var f = new StorageFileInfo(item, StorageFileType.Order)
                {
                    Readonly = this.Readonly
                };
                this.files.Add(f);
            }

            foreach (var item in dir.GetDirectories())
            {
                var f = new VallevikFolder(item.FullName)
                {
                    Readonly = this.Readonly
                };
                this.folders.Add(f);
            }
            RefreshSize();
        }

        public void Add(string path)
        {
            // A path that is neither an existing directory nor an existing file adds nothing, but
            // the totals are still recomputed.
            if (System.IO.Directory.Exists(path))
            {
                // An entry with the same full path is replaced rather than duplicated. Adding the
                // same folder twice therefore rescans it and keeps one copy.
                var folder = this.folders.ToList().FirstOrDefault(f => f.fullName == path);
                if (folder != null)
                {
                    this.Folders.Remove(folder);
                }
                this.Folders.Add(new VallevikFolder(path));
            }
            else if (System.IO.File.Exists(path))
            {
                FileInfo fileInfo = new FileInfo(path);
                if (!GlobalContext.Current.Filters.Contains(fileInfo.Extension.ToLower()))
                {
                    return;
                }
                // Files are matched by LocalPath. A re-added file is rebuilt from a new FileInfo,
                // so its details come from the file as it is now.
                var file = this.files.ToList().FirstOrDefault(f => f.LocalPath == path);
                if (file != null)
                {
                    this.Files.Remove(file);
                }
                var fileTask = new StorageFileInfo(fileInfo, StorageFileType.Order);
                
                this.Files.Add(fileTask);
            }
            RefreshSize();
        }

        public List<StorageFileInfo> GetAllFiles()
        {
            List<StorageFileInfo> result = new List<StorageFileInfo>();
            result.AddRange(files);
            foreach (var folder in folders)
            {
                // Recurses depth first: this folder's own files come first, then each subfolder's
                // files in collection order.
                result.AddRange(folder.GetAllFiles());
            }
            return result;
        }

        public void RemoveFolder(VallevikFolder folder)
        {
            this.Folders.Remove(folder);
            RefreshSize();
        }

        public void RemoveFile(StorageFileInfo file)
        {
            this.Files.Remove(file);
            RefreshSize();
        }

        private void RefreshSize()
        {
            // The local files list covers the whole subtree, while this.files holds only the
            // direct files. Size and FileCount count the subtree, but SmallFileCount counts only
            // direct files whose Size is below 1024 * 1024. For example, direct files of 500,000
            // and 3,000,000 plus a subfolder file of 1,000 give FileCount 3 and SmallFileCount 1.
            var files = this.GetAllFiles();
            this.Size = files.Sum(f => f.Size);
            this.FileCount = files.Count();
            this.SmallFileCount = this.files.Count(f => f.Size < 1024 * 1024);
        }

        public OrderFolderInput ConvertToOrderFileInput()
        {
            // Copies the name and the subtree Size from the last RefreshSize, then converts
            // subfolders and files recursively in collection order.
            OrderFolderInput orderFolder = new OrderFolderInput
            {
                name = name,
                Size = size,
            };
            foreach (var folder in folders)
            {
                orderFolder.folders.Add(folder.ConvertToOrderFileInput());
            }
            foreach (var file in files)
            {
                orderFolder.images.Add(file.ConvertToOrderImageInput());
            }
            return orderFolder;
        }
    }
}
