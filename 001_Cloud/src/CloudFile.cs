/*
 * Describes one remote file and picks out, from a listing, the names of files older than a given
 * number of days.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cloud
{
    /// <summary>
    /// 云端文件信息
    /// </summary>
    public class CloudFile
    {
        public long FileSize { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// 上传时间
        /// </summary>
        public DateTime PutTime { get; set; }

        public String Mime { get; set; }

        public String Hash { get; set; }
        /// <summary>
        /// 验证文件要上传的超出指定天数要被删除的集合
        /// </summary>
        /// <param name="cloudFileList"></param>
        /// <param name="stepDay"></param>
        /// <returns></returns>
        public static string[] GetDeleteList(IList<CloudFile> cloudFileList, int stepDay)
        {
            if (cloudFileList != null && cloudFileList.Count > 0)
            {
                IList<CloudFile> deleteFiles = null;
                try
                {
                    // A file is selected when PutTime plus stepDay days is earlier than the
                    // current local time. For example, with stepDay 15, a file put 20 days ago is
                    // selected and one put 10 days ago is not.
                    deleteFiles = cloudFileList.Where(cf => cf.PutTime.AddDays(stepDay) < System.DateTime.Now).ToList();
                    // Returns null rather than an empty array when nothing matches; the same
                    // happens if the query throws.
                    if (deleteFiles == null || deleteFiles.Count == 0) { return null; }
                }
                catch
                {
                    return null;
                }
                String[] deleteList = new string[deleteFiles.Count];
                for (int i = 0; i < deleteList.Length; i++)
                {
                    deleteList[i] = deleteFiles[i].FileName;
                }
                // Clears both the filtered list and the caller's list, so the input is empty
                // afterwards; any error while clearing is ignored.
                try { deleteFiles.Clear(); cloudFileList.Clear(); } catch { }
                return deleteList;
            }
            return null;
        }
        public override string ToString()
        {
            return this.FileName;
        }
    }
}
