/*
 * Defines the typed payloads that a chat message's JSON Data turns into. TextMessage is plain text
 * with a colour, AskMessage holds a question and its status, and OrderFileMessage describes a file
 * package. Transfer and chat code write to the file message's notifying fields at run time so
 * bound views follow progress, speed and local presence.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;

namespace Vallevik.Model
{
    /// <summary>
    /// 文本消息
    /// </summary>
    public class TextMessage
    {
        public TextMessage()
        {
            // Color defaults to Black, and a JSON payload that carries a colour overwrites it
            // during deserialization.
            this.Color = "Black";
        }

        /// <summary>
        /// 消息内容
        /// </summary>
        public string Content { get; set; }
        public string Color { get; set; }
    }

    /// <summary>
    /// Size, FileCount, CurrentProgress, Speed, InTransmission and IsExist are set through Set with
    /// their property names, so each assignment notifies bound views.
    /// </summary>
    public class OrderFileMessage : NotifyObject
    {
        private int fileCount;
        public string SavePath { get; set; }
        /// <summary>
        /// 文件数
        /// </summary>
        public int FileCount {
            get { return fileCount; }
            set { Set(ref fileCount, value, "FileCount"); }
        }

        public string PackageId { get; set; }

        private long size;
        /// <summary>
        /// 包大小
        /// </summary>
        public long Size {
            get { return size; }
            set { Set(ref size, value, "Size"); }
        }
        /// <summary>
        /// 包含的文件夹
        /// </summary>
        public List<OrderFileSubMessage> SubFiles { get; set; }

        /// <summary>
        /// 自定义文本名
        /// </summary>
        public string TextFileName { get; set; }
        public string TextFileContent { get; set; }
        /// <summary>
        /// Returns false when SubFiles is null or empty, so views can test it before walking the
        /// sub-folders.
        /// </summary>
        public bool ContanisSubFile { get { return SubFiles != null && this.SubFiles != null && this.SubFiles.Count() > 0; } }

        private double currentProgress;
        /// <summary>
        /// 当前进度
        /// </summary>
        public double CurrentProgress
        {
            get { return currentProgress; }
            set { Set(ref currentProgress, value, "CurrentProgress"); }
        }
        private double speed;
        /// <summary>
        /// 当前速度
        /// </summary>
        public double Speed
        {
            get { return speed; }
            set { Set(ref speed, value, "Speed"); }
        }

        private bool inTransmission;
        /// <summary>
        /// 传输中
        /// </summary>
        public bool InTransmission
        {
            get { return inTransmission; }
            set { Set(ref inTransmission, value, "InTransmission"); }
        }

        private bool isExist;
        /// <summary>
        /// 本地是否存在
        /// </summary>
        public bool IsExist
        {
            get { return isExist; }
            set { Set(ref isExist, value, "IsExist"); }
        }

        public IList<Model.FileModel.BaseTaskInfo> FileList { get; set; }
    }

    /// <summary>
    /// 订单附件
    /// </summary>
    public class OrderFileSubMessage
    {
        public string Title { get; set; }
        
        public IList<PhotoDto> Photos { get; set; }
    }

    public class AskMessage : NotifyObject
    {
        /// <summary>
        /// 消息内容
        /// </summary>
        public string Content { get; set; }

        private int status;
        /// <summary>
        /// 状态
        /// </summary>
        public int Status
        {
            get { return status; }
            set
            {
                status = value;
                Set(ref status, value, "Status");
            }
        }
    }

    public class OrderCache
    {
        public Order Order { get; set; }

        public IList<string> PathList { get; set; }

        public IList<long> PhotoIdList { get; set; }
        /// <summary>
        /// 所有上传的Id集
        /// </summary>
        public int FileBuninessId { get; set; }
    }
}
