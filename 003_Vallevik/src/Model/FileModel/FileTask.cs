/*
 * Represents one file in an upload or download batch as a bindable task whose setters raise
 * PropertyChanged for the UI. One constructor reads a local file and gives it a new upload key.
 * The other takes a server record and builds the local save path under a root folder, keeping that
 * path inside the root. InitCloud must run before Upload, Download or either cancel method,
 * because it creates the cloud client and speed monitor they use. It also wires the cloud
 * callbacks that update progress, TaskStatus, ErrorMsg and the completion event.
 */
using Cloud;
using static Cloud.Enums;
using System;
using System.IO;
using Vallevik.Helper;
using Vallevik.Model.Api_Entites;
using Vallevik.Services;

namespace Vallevik.Model.FileModel
{
    public class FileTask : BaseTaskInfo
    {
        #region 传递属性
        /// <summary>
        /// 文件ID
        /// </summary>
        public Int64 Id { get; set; }
        /// <summary>
        /// 图片ID属性值
        /// </summary>
        public Int64 PhotoId { get; set; }
        /// <summary>
        /// 任务取消属性值
        /// </summary>
        public bool Cancelled { get; set; }
        /// <summary>
        /// 下载的URL属性
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 缩略图的URL值
        /// </summary>
        public string ThumbNailUrl { get; set; }

        /// <summary>
        /// 速度变化的委托 1秒钟变化一次
        /// </summary>
        public event SpeedMonitor.SpeedEventHandler OnSpeedChanged;
        #endregion

        #region 自身属性
        /// <summary>
        /// Created once by InitCloud and null before that. Upload, Download, CancelUpload and
        /// CancelDownload all dereference it, so they need InitCloud first.
        /// </summary>
        private CloudBase cloudBase;
        /// <summary>
        /// Also created in InitCloud. Upload and Download start it with the resume offset and
        /// FileSize, and its speed events are copied into Speed and LessTime.
        /// </summary>
        private SpeedMonitor speedMonitor;

        private static readonly string[] split_array = new string[] { "\\" };

        /// <summary>
        /// 进度比值 扩展使用
        /// </summary>
        private double currentProgress;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged. Speed, LessTime
        /// and ErrorMsg raise only when the value changes.
        /// </summary>
        public double CurrentProgress
        {
            get { return currentProgress; }
            set
            {
                currentProgress = value;
                base.RaisePropertyChanged("CurrentProgress");
            }
        }

        private double speed;
        public double Speed
        {
            get { return speed; }
            set
            {
                if (speed != value)
                {
                    speed = value;
                    base.RaisePropertyChanged("Speed");
                }
            }
        }

        private double lessTime;
        /// <summary>
        /// 剩余时间
        /// </summary>
        public double LessTime
        {
            get { return lessTime; }
            set
            {
                if (lessTime != value)
                {
                    lessTime = value;
                    base.RaisePropertyChanged("LessTime");
                }
            }
        }

        private string errorMsg;
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMsg
        {
            get { return errorMsg; }
            set
            {
                if (errorMsg != value)
                {
                    errorMsg = value;
                    base.RaisePropertyChanged("ErrorMsg");
                }
            }
        }

        /// <summary>
        /// The cloud-side key for the transfer. FormatUploadFileName fills it for uploads, and
        /// FormatDownloadFileName derives it from Url for downloads.
        /// </summary>
        private string cloudFileName;
        /// <summary>
        /// 云端储存的名称
        /// </summary>
        public string CloudFileName
        {
            get { return cloudFileName; }
            set
            {
                cloudFileName = value;
                base.RaisePropertyChanged("CloudFileName");
            }
        }

        private string thumbNailName;
        /// <summary>
        /// 云端缩略图储存的名称
        /// </summary>
        public string ThumbNailName
        {
            get { return thumbNailName; }
            set
            {
                thumbNailName = value;
                base.RaisePropertyChanged("ThumbNailName");
            }
        }

        private ImageTag imageTag;
        /// <summary>
        /// 批注信息
        /// </summary>
        public ImageTag ImageTag
        {
            get { return imageTag; }
            // Setting a tag also resets RepairStatus: null gives 未返修, and any tag gives 返修中.
            set
            {
                imageTag = value;
                base.RaisePropertyChanged("ImageTag");

                //修图状态
                RepairStatus = imageTag == null ? Enums.RepairStatus.未返修 : Enums.RepairStatus.返修中;
            }
        }

        private bool isBack;
        /// <summary>
        /// 是否返修图
        /// </summary>
        public bool IsBack
        {
            get { return isBack; }
            set
            {
                isBack = value;
                base.RaisePropertyChanged("IsBack");
            }
        }

        private bool backComplete;
        public bool BackComplete
        {
            get { return backComplete; }
            set
            {
                backComplete = value;
                base.RaisePropertyChanged("BackComplete");
            }
        }

        /// <summary>
        /// 上传点击的返修
        /// </summary>
        public  bool IsFullImage = false;

        private DateTime? uploadDate;
        public DateTime? UploadDate
        {
            get
            {
                return uploadDate;
            }
            set
            {
                uploadDate = value;
                base.RaisePropertyChanged("UploadDate");
            }
        }

        /// <summary>
        /// 修图状态属性值
        /// </summary>
        private Enums.RepairStatus repairStatus;
        public Enums.RepairStatus RepairStatus
        {
            get { return repairStatus; }
            set
            {
                repairStatus = value;
                base.RaisePropertyChanged("RepairStatus");
            }
        }
        #endregion


        public FileTask() { }

        /// <summary>
        /// 文件任务构造函数
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="parent">批次文件夹</param>
        /// <param name="businessType">文件任务业务类型（上传或下载）</param>
        public FileTask(string filePath, FolderTask parent, Enums.FileBusinessType businessType)
        {
            RepairStatus = Enums.RepairStatus.未返修;

            FileBusinessType = businessType;
            TaskStatus = Enums.TaskStatus.等待中;
            FileType = Enums.FileType.File;

            // The file must exist, because FileInfo.Length throws FileNotFoundException for a
            // missing file.
            FileInfo fileInfo = new FileInfo(filePath);
            Name = fileInfo.Name;
            FullPath = fileInfo.FullName;

            FileSize = fileInfo.Length;

            // A local file gets the current time as its UploadDate, not any of the file's own
            // timestamps.
            UploadDate = DateTime.Now;

            CurrentProgress = 0;
            Parent = parent;

            // Gives the task a new cloud key from the helper; Url stays null for tasks built this
            // way.
            FormatUploadFileName();
        }


        /// <summary>
        /// 文件任务构造函数,新建工作室文件的被赋值函数
        /// </summary>
        /// <param name="isFullImage"></param>
        /// <param name="id">文件id</param>
        /// <param name="photoId">图片id</param>
        /// <param name="url">文件url</param>
        /// <param name="sltUrl">缩略图url</param>
        /// <param name="fileName">文件名称</param>
        /// <param name="fileSize">文件大小</param>
        /// <param name="parent">父目录</param>
        /// <param name="businessType">文件任务业务类型(上传或下载）</param>
        /// <param name="imgTag">图片的批注信息</param>
        /// <param name="isBack">图片是否是返修图</param>
        /// <param name="backComplete">图片的返修是否完成</param>
        /// <param name="time">图片的生成时间</param>
        /// <param name="defaultPath">保存根目录</param>
        /// <param name="orderFolderName">订单文件夹名称</param>
        /// <param name="repairName">指定保存修图路径时的名称,修图默认名称“修图”</param>
        public FileTask(bool isFullImage, Int64 id, Int64 photoId, string url, string sltUrl, string fileName, Int64 fileSize, FolderTask parent, Enums.FileBusinessType businessType, string imgTag, bool isBack, bool backComplete, string time,string defaultPath,string orderFolderName, string repairName = "")
        {
            // Fills the task from a server record. Nothing here touches the disk; the target
            // folder is created later, by Download.
            IsFullImage = isFullImage;

            Id = id;
            PhotoId = photoId;
            IsBack = isBack;
            BackComplete = backComplete;
            FileBusinessType = businessType;

            TaskStatus = Enums.TaskStatus.等待中;
            FileType = Enums.FileType.File;

            Name = fileName;
            Url = url;
            ThumbNailUrl = sltUrl;

            FileSize = fileSize;


            Parent = parent;

            // DateTime.Parse uses the current culture and throws FormatException when time cannot
            // be parsed, which fails the whole construction.
            UploadDate = DateTime.Parse(time);

            if (!string.IsNullOrEmpty(imgTag))
            {
                ImageTag = Newtonsoft.Json.JsonConvert.DeserializeObject<ImageTag>(imgTag);
            }
            //描述修图状态
            RepairStatus = Enums.RepairStatus.未返修;
            // This overwrites whatever the ImageTag setter chose, so the final status depends only
            // on the two flags. Not back gives 未返修, back and complete gives 返修完成, and back but not
            // complete gives 返修中.
            if (isBack)
            {
                RepairStatus = backComplete ? Enums.RepairStatus.返修完成 : Enums.RepairStatus.返修中;
            }

            // Gives the full chain from the root folder down to Parent; for example, parents A
            // then B give \A\B. A null Parent gives an empty string.
            String dicRoot=Helper.DicretoryPathHelper.GetDirectoryPath(Parent);
            // The leading backslash is dropped because Path.Combine treats a rooted later part as
            // the whole path and would discard defaultPath and orderFolderName.
            if (dicRoot.StartsWith("\\"))
            {
                dicRoot=dicRoot.Substring(1);
            }
            string subFolderPath = System.IO.Path.Combine(defaultPath, orderFolderName, dicRoot);
            // Example: defaultPath D:\Save, orderFolderName Order1, chain A\B and Name x.jpg give
            // D:\Save\Order1\A\B\x.jpg.
            FullPath = System.IO.Path.Combine(subFolderPath, Name);
            // The folder and file names come from the record, so a name containing .. could point
            // outside defaultPath; the check throws InvalidDataException in that case.
            EnsureWithinFolder(defaultPath, FullPath);

            // Needs a non-null Url, because FormatDownloadFileName calls Url.Substring.
            FormatDownloadFileName();
        }

        /// <summary>
        /// Turns both paths into full paths with exactly one trailing separator, then compares them
        /// as a case-insensitive prefix. The trailing separator stops D:\Save2 from matching the
        /// root D:\Save. D:\Save\..\x resolves to D:\x and throws InvalidDataException, and an
        /// empty base is read as the current directory.
        /// </summary>
        private static void EnsureWithinFolder(string baseFolder, string path)
        {
            char[] separators = new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar };
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(separators) + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(path).TrimEnd(separators) + System.IO.Path.DirectorySeparatorChar;
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(string.Format("Invalid path: {0}", path));
            }
        }

        /// <summary>
        /// 实始化云
        /// </summary>
        /// <param name="cloudName">云基类的名字</param>
        /// <param name="uploadToken">上传令牌</param>
        /// <param name="domainName">空间域名</param>
        public override void InitCloud(string cloudName, string uploadToken, string domainName, LoadEnum loadType)
        {
            // Only the first call sets anything up; later calls are ignored, even with a different
            // token or cloud name.
            if (cloudBase == null)
            {
                // The monitor reports its readings through SpeedMonitor_OnSpeedChanged.
                speedMonitor = new SpeedMonitor(1500);
                speedMonitor.OnSpeedChanged += SpeedMonitor_OnSpeedChanged;

                cloudBase = CloudFactory.CreateCloud(cloudName, uploadToken, domainName, loadType);
                // Each progress report clears ErrorMsg, so a message left by OnAutoReUpload
                // disappears once bytes move again. The report is also forwarded to
                // OnUploadProcess.
                cloudBase.OnUploadProcess = (p, s) =>
                {
                    CurrentProgress = p;

                    speedMonitor.UpdateOffset(s);
                    OnUploadProcess?.Invoke(p, s);

                    ErrorMsg = string.Empty;
                };


                // Marks the task 上传完成. The speed monitor is not stopped here; Upload stops it
                // after its blocking call returns.
                cloudBase.OnUploadSuccess = (s) =>
                {
                    ErrorMsg = string.Empty;
                    TaskStatus = Enums.TaskStatus.上传完成;

                };

                #region 上传失败
                // Keeps the message in ErrorMsg, reports it through LogService and marks the task
                // 上传失败.
                cloudBase.OnUploadFailure = (s) =>
                {
                    ErrorMsg = s;
                    Console.WriteLine("upload error: {0},{1}", Name, s);
                    LogService.SendErrorReport(string.Format("Upload Error:{0}", Name), s);
                    TaskStatus = Enums.TaskStatus.上传失败;
                };
                #endregion

                // Only shows the retry message and leaves TaskStatus unchanged.
                cloudBase.OnAutoReUpload = (p) =>
                {
                    ErrorMsg = p;
                    Console.WriteLine(p);
                };
                #region 下载

                // Does the same bookkeeping as upload progress, but forwards to OnDownloadProcess
                // instead.
                cloudBase.OnDownloadProcess = (p, s) =>
                {
                    CurrentProgress = p;

                    speedMonitor.UpdateOffset(s);

                    ErrorMsg = string.Empty;
                    Console.WriteLine("download process:{0} \t {1}", Name, s);

                    OnDownloadProcess?.Invoke(p, s);
                };

                //下载完成
                cloudBase.OnDownloadSuccess = (s) =>
                {
                    // A successful download resets progress to 0, whereas a successful upload
                    // leaves it at its last value.
                    CurrentProgress = 0;
                    TaskStatus = Enums.TaskStatus.下载完成;
                    speedMonitor.StopMonitor();
                    ErrorMsg = string.Empty;
                    Console.WriteLine("downlaod ok{0}", Name);

                    // OnDownloadCompleted fires on both success and failure, so a listener has to
                    // read TaskStatus to tell them apart.
                    OnDownloadCompleted?.Invoke(this);
                };

                // Marks the task 下载失败, stops the monitor, keeps the message and reports it.
                cloudBase.OnDownloadFailure = (s) =>
                {
                    TaskStatus = Enums.TaskStatus.下载失败;
                    speedMonitor.StopMonitor();
                    ErrorMsg = s;
                    LogService.SendErrorReport(string.Format("Download Error:{0}", Name), s);
                    Console.WriteLine("download error: {0},{1}", Name, s);

                    OnDownloadCompleted?.Invoke(this);
                };
                #endregion
            }

        }



        /// <summary>
        /// Copies the monitor's values into the bindable properties, then passes them on to
        /// OnSpeedChanged subscribers.
        /// </summary>
        private void SpeedMonitor_OnSpeedChanged(double speed, double lessTime)
        {
            Speed = speed;
            LessTime = lessTime;
            Console.WriteLine("Speed:" + speed.ToString());
            OnSpeedChanged?.Invoke(speed, lessTime);
        }


        /// <summary>
        /// 上传
        /// </summary>
        public override bool Upload()
        {
            Console.WriteLine(string.Format("begin upload：{0}", Name));
            ErrorMsg = string.Empty;
            // The status and cleared error are set before the transfer starts, so the UI shows 上传中
            // at once.
            TaskStatus = Enums.TaskStatus.上传中;

            // Asks the cloud how far an earlier upload of this key got. With no resume info, the
            // monitor starts from 0 and the upload receives null.
            ResumeInfo resumeInfo = cloudBase.GetUploadResumeOffset(CloudFileName);
            //启动速度
            speedMonitor.StartMonitor(resumeInfo?.LastOffset ?? 0, FileSize);

            //进入阻塞 函数只有上传成功后才返回
            var b = cloudBase.Upload(CloudFileName, FullPath, resumeInfo);

            // Stopped whether the upload returned true or false.
            speedMonitor.StopMonitor();

            Console.WriteLine(string.Format("upload ok：{0}", Name));
            return b;
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="saveFolderPath">指定保存路径：如果有值，则会保存到指定路径，否则保存到自动生成的默认路径。</param>
        /// <returns></returns>
        public override bool Download(string saveFolderPath = "")
        {
            Console.WriteLine(string.Format("begin downlaod {0}", Name));

            // The status changes before the folder check, so a failed check still moves it to 下载失败
            // through OnDownloadFailure.
            TaskStatus = Enums.TaskStatus.下载中;

            //是否需要自动创建文件夹
            try
            {
                if (string.IsNullOrEmpty(saveFolderPath))
                {
                    // The folder FullPath is in.
                    saveFolderPath = Path.GetDirectoryName(FullPath);
                }

                if (!Directory.Exists(saveFolderPath))
                {
                    Directory.CreateDirectory(saveFolderPath);
                }
            }
            catch(IOException e)
            {
                // Calls the failure callback directly, so this case gets the same status, error
                // report and OnDownloadCompleted event as a failed transfer.
                cloudBase.OnDownloadFailure(e.Message);
                Console.WriteLine(e.Message);
                return false;
            }
           

            // The resume offset is that of the file being written, in saveFolderPath.
            long offset = cloudBase.GetDownloadResumeOffset(Path.Combine(saveFolderPath, Path.GetFileName(FullPath)));
            // The monitor starts from the bytes already on disk, so speed and remaining time cover
            // only the rest of the file.
            speedMonitor.StartMonitor(offset,FileSize);

            // A task that knows only its Url (a preview) takes the cloud name from it.
            if (string.IsNullOrEmpty(CloudFileName))
            {
                FormatDownloadFileName();
            }
            // Saved under FullPath's name, where the file is looked for. The expected size is
            // passed only for full images, and 0 is passed otherwise.
            return cloudBase.Download(CloudFileName, saveFolderPath, Path.GetFileName(FullPath), IsFullImage?FileSize:0L);
        }

        /// <summary>
        /// 取消上传
        /// </summary>
        public override void CancelUpload()
        {
            // Cancelled is set only after the cloud cancel returns.
            cloudBase.CancelUpload();
            Cancelled = true;
        }

        /// <summary>
        /// 取消下载
        /// </summary>
        public override void CancelDownload()
        {
            cloudBase.CancelDownload();
            Cancelled = true;
        }



        /// <summary>
        /// Each call makes a new key, so calling it again after an upload has begun changes the key
        /// that Upload and its resume lookup use.
        /// </summary>
        public void FormatUploadFileName()
        {
            CloudFileName = QiniuFileKeyHelper.CreateOrderKey();
        }

        public void FormatDownloadFileName()
        {
            // Keeps the text after the last slash, so a/b/k1 gives k1. A Url with no slash gives
            // -1 + 1 = 0, and so the whole Url.
            CloudFileName = Url.Substring(Url.LastIndexOf("/") + 1);
        }
    }
}
