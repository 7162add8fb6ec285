/*
 * An order folder tree that also carries a save path, remark and key, and converts itself into a
 * storage folder placed under the user's configured order file root.
 */
using Vallevik.Core.Storage;
using Vallevik.Helper;
using Vallevik.Storage;

namespace Vallevik.Model.Api_Entites
{
    /* 文件上传*/
    public class OrderFileContainerDto : OrderFolderDto
    {
        public bool isFullImage { get; set; }
        public string savePath { get; set; }

        public string Remark { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// 将OrderFileContainerDto转换为YunliFolder
        /// </summary>
        /// <returns></returns>
        public VallevikFolder ConvertToStorageFolder()
        {
            string rootPath = GlobalContext.Current.UserConfig.OrderFileRootPath;
            // savePath is relative to the root. A rooted savePath replaces the root in
            // Path.Combine, and D:\Orders with ..\x resolves to D:\x; the next check rejects both
            // with InvalidDataException.
            string basePath = System.IO.Path.Combine(rootPath, savePath);
            EnsureWithinFolder(rootPath, basePath);
            // Calls the base overload with the checked path, so the tree's own folder is placed at
            // basePath.
            return base.ConvertToStorageFolder(basePath);
        }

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
    }
}
