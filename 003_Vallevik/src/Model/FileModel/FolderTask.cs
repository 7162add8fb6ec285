/*
 * Builds a tree of FolderTask and FileTask nodes from a local directory. It keeps only files whose
 * lowercase extension is in GlobalContext.Current.Filters and drops folders with no such file
 * anywhere below them. A second constructor makes a named node with a given size and an empty
 * child list for callers to fill. InitCloud passes the cloud settings down to every child, and
 * GetFiles flattens the tree into a list of FileTask.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Vallevik.Helper;

namespace Vallevik.Model.FileModel
{
    public class FolderTask : BaseTaskInfo
    {
        #region 属性
        /// <summary>
        /// In the scanning constructor this counts filtered files in the whole subtree, not only
        /// direct children; the other constructor leaves it at 0.
        /// </summary>
        private int fileCount;
        /// <summary>
        /// 文件数量
        /// </summary>
        public int FileCount
        {
            get { return fileCount; }
            set
            {
                fileCount = value;
                RaisePropertyChanged("FileCount");
            }
        }

        /// <summary>
        /// Null on a node whose scan found no files, because that constructor returns before
        /// creating the list.
        /// </summary>
        public ObservableCollection<BaseTaskInfo> ChildList { get; set; }

        /// <summary>
        /// 是否空文件夹
        /// </summary>
        public bool IsEmptyFolder
        {
            get
            {
                return FileCount == 0;
            }
        }
        #endregion
        public FolderTask(string folderPath, FolderTask parent, Enums.FileBusinessType businessType)
        {
            FileType = Enums.FileType.Folder;
            FileBusinessType = businessType;

            DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);

            #region 计算文件夹内文件个数和大小
            // Extensions are lowercased before the lookup, so Photo.JPG is tested as .jpg.
            IEnumerable<FileInfo> files = directoryInfo.GetFiles("*", SearchOption.AllDirectories).Where(f => GlobalContext.Current.Filters.Contains(f.Extension.ToLower()));
            FileCount = files.Count();
            //如果是空文件夹,则不做任何处理
            if (IsEmptyFolder)
            {
                // Returning here leaves Name, FullPath, Parent, FileSize and ChildList unset; the
                // parent's loop below drops such nodes.
                directoryInfo = null;
                //文件夹为空跳过,不用创建空文件夹的任务
                return;
            } else {
                // Total bytes of every filtered file in the subtree.
                FileSize = files.Sum(cf => cf.Length);                
            }
            #endregion

            Name        = directoryInfo.Name;
            FullPath    = directoryInfo.FullName;
            Parent      = parent;

            ChildList = new ObservableCollection<BaseTaskInfo>();


            // Each subfolder is built by this same constructor, which scans its own subtree again.
            DirectoryInfo[] directorys = directoryInfo.GetDirectories("*", SearchOption.TopDirectoryOnly);
            if ((directorys != null) && (directorys.Count()>0)) {
                foreach (DirectoryInfo direct in directorys) {
                    FolderTask folderTask = new FolderTask(direct.FullName, this, businessType);
                    if (folderTask.IsEmptyFolder)
                    {
                        folderTask = null;
                        continue;
                    }
                    ChildList.Add(folderTask);                    
                }
            }

            // Direct files are added after the subfolders, so ChildList holds folders first, then
            // files.
            IEnumerable<FileInfo> fileInfos = directoryInfo.GetFiles("*", SearchOption.TopDirectoryOnly).Where(f => GlobalContext.Current.Filters.Contains(f.Extension.ToLower()));
            if ((fileInfos !=null) && (fileInfos.Count() > 0))
            {
                foreach (FileInfo file in fileInfos)
                {
                    // Each FileTask reads its size from disk and gets its own upload key.
                    ChildList.Add(new FileTask(file.FullName, this, businessType));
                }
            }
            directoryInfo = null;
        }




        /// <summary>
        /// 文件夹
        /// </summary>
        /// <param name="folderName">文件夹名</param>
        /// <param name="fileSize">包含文件大小</param>
        /// <param name="parent">父文件夹</param>
        /// <param name="businessType">业务类型</param>
        public FolderTask(string folderName, long fileSize, FolderTask parent, Enums.FileBusinessType businessType)
        {
            // No scan happens here: FileCount stays 0, so IsEmptyFolder is true even when fileSize
            // is not 0.
            FileType = Enums.FileType.Folder;
            FileBusinessType = businessType;

            Name = folderName;
            Parent = parent;
            ChildList = new ObservableCollection<BaseTaskInfo>();
            FileSize = fileSize;
        }

        public override void InitCloud(string cloudName, string uploadToken, string domainName, Cloud.Enums.LoadEnum loadType)
        {
            // The folder holds no cloud client of its own. It needs a non-null ChildList and
            // reaches every file through the nested folders.
            foreach (BaseTaskInfo t in ChildList)
            {
                t.InitCloud(cloudName, uploadToken, domainName, loadType);
            }
        }


        /// <summary>
        /// 获取当前目录 下所有文件和子目录中的文件 (后期扩展,更改文件过滤和获取!缩减文件使用)
        /// </summary>
        /// <param name="searchOption">搜索方式</param>
        /// <param name="folderTask">指定查询目录,第一次传入null</param>
        /// <param name="childList">返回文件列表</param>
        /// <returns></returns>
        public IList<FileTask> GetFiles(SearchOption searchOption, FolderTask folderTask, IList<FileTask> childList)
        {
            // A null folderTask means start at this node. A null childList gets a new list, and a
            // passed list is appended to.
            if (folderTask == null)
            {
                folderTask = this;
            }
            
            if (childList == null) {
                childList = new List<FileTask>();
            }

            //查询顶级目录
            if (searchOption == SearchOption.TopDirectoryOnly)
            {
                // Collects only direct FileTask children and skips subfolders.
                if (folderTask.ChildList.Count == 0) {
                    return childList;
                }

                foreach (BaseTaskInfo c in folderTask.ChildList)
                {
                    if (c is FileTask)
                    {
                        childList.Add(c as FileTask);
                    }
                }
            }
            else
            {
                //查询所有子目录文件
                foreach (BaseTaskInfo c in folderTask.ChildList)
                {
                    // Depth first: files keep ChildList order, and a folder's files appear where
                    // that folder sits. For example, [folder A holding a1, file b] gives [a1, b].
                    if (c is FileTask)
                    {
                        childList.Add(c as FileTask);
                        continue;
                    }

                    //目录继续 递归
                    FolderTask f = c as FolderTask;
                    // Any child that is not a FileTask is treated as a FolderTask; the as cast
                    // gives null for anything else.
                    childList = f.GetFiles(searchOption, f, childList);
                }
            }
            return childList;
        }

    }
}
