/*
 * Holds a folder tree from the order file API, with names, sizes, nested folders and images. It
 * converts that tree into a read-only VallevikFolder tree whose files are download entries with
 * local paths under a given directory. The constructor starts both lists empty.
 */
using System.Collections.Generic;
using Vallevik.Core.Storage;
using Vallevik.Helper;
using Vallevik.Storage;

namespace Vallevik.Model.Api_Entites
{
    /// <summary>
    /// 文件上传，传前信息
    /// </summary>
    public class OrderFolderDto
    {
        public OrderFolderDto()
        {
            images = new List<OrderImageDto>();
            folders = new List<OrderFolderDto>();
        }

        /// <summary>
        /// 文件夹名称
        /// </summary>
        public string name;

        public long size;

        /// <summary>
        /// 子文件夹
        /// </summary>
        public IList<OrderFolderDto> folders { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        public IList<OrderImageDto> images { get; set; }
        #region 文件夹和文件本地化存储
        /// <summary>
        /// Virtual so that OrderFileContainerDto can supply the base path. This node's folder maps
        /// to path, and each child folder is converted recursively with path joined to the child's
        /// name.
        /// </summary>
        public virtual VallevikFolder ConvertToStorageFolder(string path)
        {
            VallevikFolder folder = new VallevikFolder()
            {
                Name = this.name,

                Readonly = true,
                Size = this.size
            };

            //遍历子文件夹
            if (this.folders != null)
            {
                foreach (var f in this.folders)
                {
                    string subFolderPath = System.IO.Path.Combine(path, f.name);
                    // Rejects a child name such as ..\x, or a rooted name, that would leave path.
                    // It throws InvalidDataException before anything is added.
                    EnsureWithinFolder(path, subFolderPath);
                    folder.Folders.Add(f.ConvertToStorageFolder(subFolderPath));
                }
            }

            //遍历照片
            if (this.images != null)
            {
                foreach (var f in this.images)
                {
                    string localPath = System.IO.Path.Combine(path, f.name);
                    EnsureWithinFolder(path, localPath);
                    // Each image becomes a read-only StorageFileInfo of type Order with a
                    // Downloader task. It carries the image's url, thumbnail, size and content
                    // type, and the local path it will be saved to.
                    StorageFileInfo file = new StorageFileInfo(Vallevik.Core.Storage.StorageFileType.Order)
                    {
                        TaskType = Vallevik.Storage.CloudTasks.Downloader,
                        Name = f.name,
                        Url = f.url,
                        Readonly = true,
                        Thumbnail = f.thumbnailUrl,
                        LocalPath = localPath,
                        Size = f.size,
                        ContentType = f.ContentType
                    };
                    folder.Files.Add(file);
                }
            }
            return folder;
        }

        /// <summary>
        /// Both paths are made full with exactly one trailing separator and compared as a
        /// case-insensitive prefix. A sibling folder such as D:\Orders2 therefore does not pass for
        /// the root D:\Orders.
        /// </summary>
        private static void EnsureWithinFolder(string baseFolder, string path)
        {
            char[] separators = new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar };
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(separators) + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(path).TrimEnd(separators) + System.IO.Path.DirectorySeparatorChar;
            if (!full.StartsWith(root, System.StringComparison.OrdinalIgnoreCase))
            {
                throw new System.IO.InvalidDataException(string.Format("Invalid path: {0}", path));
            }
        }
        #endregion
    }
}
