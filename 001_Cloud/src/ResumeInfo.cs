/*
 * Carries a resume point from GetUploadResumeOffset to Upload: a byte offset plus
 * provider-specific state in LastInfo.
 */
using System;

namespace Cloud
{
    public class ResumeInfo
    {
        /// <summary>
        /// 记录上次文件上传的位置
        /// </summary>
        public long LastOffset;
        public long FileSize;
        /// <summary>
        /// 记录上次文件传输的其他相关信息
        /// </summary>
        public Object LastInfo;

        public ResumeInfo()
        {
            LastOffset = FileSize = 0;
        }
    }
}
