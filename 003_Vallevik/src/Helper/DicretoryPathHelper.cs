/*
 * Builds a backslash-separated path string for a FolderTask by walking its Parent links upward,
 * optionally stopping just below a given top folder.
 */
using System.Text;
using Vallevik.Model.FileModel;

namespace Vallevik.Helper
{
    public class DicretoryPathHelper
    {
        /// <summary>
        /// 获取文件夹的相对路径
        /// </summary>
        /// <param name="currentFolder">当前节点文件夹</param>
        /// <param name="topFolder">嵌套路径 顶级文件夹</param>
        /// <returns></returns>
        public static string GetDirectoryPath(FolderTask currentFolder, FolderTask topFolder = null)
        {
            if (currentFolder == null)
            {
                return string.Empty;
            }

            // A folder with no Parent gives \Name, even when it is the topFolder itself.
            if (currentFolder.Parent == null)
            {
                return string.Format("\\{0}", currentFolder.Name);
            }
            var workfolder = currentFolder;

            StringBuilder path = new StringBuilder();

            // Each pass puts the current name in front, so C under B under root A gives \A\B\C;
            // with topFolder A the loop stops before A and gives \B\C.
            do
            {
                path.Insert(0, string.Format("\\{0}", workfolder.Name));
                workfolder = workfolder.Parent;
            } while (workfolder != null && workfolder != topFolder);

            return path.ToString();
        }
    }
}
