/*
 * Describes a server-side photo whose Url setter derives two file keys from the URL's last path
 * segment. Progress and thumbnail changes notify bound views, and Clone copies the transferable
 * fields into a new instance.
 */
using System;
using System.Linq;

using Vallevik.Storage;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace Vallevik.Model
{
    public class PhotoDto : ViewModelBase
    {
        public long Id { get; set; }

        private string url;
        public string Url
        {
            get { return url; }
            set
            {
                url = value;
                this.RaisePropertyChanged("Url");

                // Both keys are cleared first, so a null or empty Url leaves them empty. Otherwise
                // ServerFileKey is everything after the last slash and FileKey drops any query
                // part: "img/abc.jpg?v=2" gives "abc.jpg?v=2" and "abc.jpg". A URL with no slash
                // is used whole.
                this.FileKey = this.ServerFileKey = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    this.ServerFileKey = value.Substring((value.LastIndexOf("/") + 1));
                    this.FileKey = this.ServerFileKey.Contains("?") ? this.ServerFileKey.Substring(0, ServerFileKey.IndexOf("?")) : this.ServerFileKey;
                }
            }
        }

        /// <summary>
        /// 临时的URL用于未上传时显示
        /// </summary>
        public string TempUrl { get; set; }

        private string thumbnailUrl;
        public string ThumbnailUrl
        {
            get { return thumbnailUrl; }
            set { thumbnailUrl = value; this.RaisePropertyChanged("ThumbnailUrl"); }
        }
        public long FileSize { get; set; }

        public string ServerFileKey { get; set; }
        public string FileKey { get; set; }

        private double currentProgress;
        /// <summary>
        /// 当前进度
        /// </summary>
        public double CurrentProgress
        {
            get { return currentProgress; }
            set
            {
                currentProgress = value;
                this.RaisePropertyChanged("CurrentProgress");
            }
        }

        public int ChatMessageID { get; set; }

        /// <summary>
        /// 扩展标志备用
        /// </summary>
        public long Tag { get; set; }

        public PhotoDto Clone()
        {
            // Initializers run in order, so the keys derived by setting Url are then replaced by
            // the copied FileKey and ServerFileKey. TempUrl and ChatMessageID are not copied.
            return new PhotoDto() { Id = Id, Url = this.Url, Tag = this.Tag, ThumbnailUrl = this.ThumbnailUrl, CurrentProgress = this.CurrentProgress, FileKey = this.FileKey, FileSize = this.FileSize, ServerFileKey = this.ServerFileKey,MessengerInstance=this.MessengerInstance };
        }
    }
}
