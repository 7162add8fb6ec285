/*
 * Holds an order as a bindable object, its requirement and note types, and its chat messages. The
 * order is mostly plain data. Its CompletedTime setter derives UseTime from BeginTime. An
 * OrderChatMessage turns its JSON Data into a typed object chosen by MessageType. It also follows
 * an attached Storage.Job: the job's state on assignment, and its success or fault events, are
 * mapped to numeric StatusId values. A successful job also fills in size, file count and local
 * presence on the file message.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Shapes;

namespace Vallevik.Model
{
    /// <summary>
    /// Most members are auto-properties that raise no change notification; only CompletedTime,
    /// UseTime, Comment, CommentAgain, Score and Tooltip notify bound views.
    /// </summary>
    public class OrderInfo : ViewModelBase
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Guid { get; set; }

        public int TimeRequireId { get; set; }

        /// <summary>
        /// 预计拍摄时间
        /// </summary>
        public string TimeRequireName { get; set; }

        public int StudioId { get; set; }

        public string StudioName { get; set; }

        /// <summary>
        /// 工作室编号
        /// </summary>
        public string StudioNumber { get; set; }

        public string StudioLogoUrl { get; set; }

        public int PhotoGrapherId { get; set; }

        public string PhotographerName { get; set; }

        /// <summary>
        /// 摄影师编号
        /// </summary>
        public string PhotoGrapherNumber { get; set; }

        public string PhotographerLogoUrl { get; set; }
        
        /// <summary>
        /// 套系价格
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// 规格图片数
        /// </summary>
        public int PhotoCount { get; set; }
        
        public string OrderNumber { get; set; }

        public int PhotoTypeId { get; set; }

        public string PhotoTypeName { get; set; }

        /// <summary>
        /// 是否试用
        /// </summary>
        public bool IsTry { get; set; }
        
        /// <summary>
        /// 开工时间
        /// </summary>
        public DateTime? BeginTime { get; set; }

        /// <summary>
        /// 约定交片时间
        /// </summary>
        public string BackTime { get; set; }

        private DateTime? completedTime;

        /// <summary>
        /// 完成时间
        /// </summary>
        public DateTime? CompletedTime
        {
            get { return completedTime; }
            set
            {
                completedTime = value;
                RaisePropertyChanged("CompletedTime");
                // UseTime is computed only here, so BeginTime must already be set when
                // CompletedTime is assigned; begin 09:00 and completed 17:30 give 08:30:00. If
                // either value is missing, UseTime keeps its previous value, and a completion
                // earlier than the start yields a negative span.
                if (value.HasValue)
                {
                    if (this.BeginTime.HasValue)
                    {
                        this.UseTime = value.Value - this.BeginTime.Value;
                    }
                }
            }
        }

        private TimeSpan useTime;

        /// <summary>
        /// 订单摄影所用时间
        /// </summary>
        public TimeSpan UseTime
        {
            get { return useTime; }
            set
            {
                useTime = value;
                RaisePropertyChanged("UseTime");
            }
        }

        /// <summary>
        /// 订单总价
        /// </summary>
        public double OrderTotal { get; set; }

        /// <summary>
        /// 设计指定金额
        /// </summary>
        public double DesignSubTotal { get; set; }

        /// <summary>
        /// 摄影要求金额
        /// </summary>
        public double PhotoSubTotal { get; set; }

        /// <summary>
        /// 时间要求金额
        /// </summary>
        public double TimeSubTotal { get; set; }

        /// <summary>
        /// 订单优惠
        /// </summary>
        public double OrderDiscount { get; set; }

        /// <summary>
        /// 订单备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 试用订金及支付备注
        /// </summary>
        public string TryOrderRequire { get; set; }

        /// <summary>
        /// 已退金额
        /// </summary>
        public double RefundedAmount { get; set; }

        /// <summary>
        /// 支付状态
        /// </summary>
        public int PaymentStatusId { get; set; }
        
        private string comment;

        public string Comment
        {
            get { return comment; }
            set
            {
                comment = value;
                RaisePropertyChanged("Comment");
            }
        }

        private string commentAgain;

        public string CommentAgain
        {
            get { return commentAgain; }
            set
            {
                commentAgain = value;
                RaisePropertyChanged("CommentAgain");
            }
        }

        private int score;

        public int Score
        {
            get { return score; }
            set
            {
                score = value;
                RaisePropertyChanged("Score");
            }
        }
        
        /// <summary>
        /// These lists have no initialiser, so they stay null until deserialization or code assigns
        /// them.
        /// </summary>
        public IList<OrderDesignRequire> DesignRequire { get; set; }

        public IList<OrderPhotoRequire> PhotoRequire { get; set; }

        public IList<OrderProcessRequire> ProcessRequire { get; set; }

        public string FinishMessage { get; set; }
        public string FinishTime { get; set; }
        public string RequireText { get; set; }
        public bool CanSubmitRepairJob { get; set; }
        public bool CanComplaint { get; set; }
        public bool HasComplaint { get; set; }

        /// <summary>
        /// 是否已暂存于本地
        /// </summary>
        public bool HasFile { get; set; }
        public bool CanCancelComplaint { get; set; }
        public string ComplaintHope { get; set; }
        public string ComplaintReason { get; set; }
        public string FolderName { get; set; }
        public IList<OrderNote> Events { get; set; }
        public IList<OrderChatMessage> Chat { get; set; }

        private string tooltip;
        public string Tooltip
        {
            get { return tooltip; }
            set
            {
                tooltip = value;
                RaisePropertyChanged("Tooltip");
            }
        }
        public string SourceFileMessageKey { get; set; }

        public string CompletedFileMessageKey { get; set; }
    }

    /// <summary>
    /// SubTotal is stored as given; nothing in this class derives it from Price and Quantity.
    /// </summary>
    public class OrderDesignRequire
    {
        public int RequireId { get; set; }
        public string RequireName { get; set; }
        public bool UsePrice { get; set; }
        public bool UseQuantity { get; set; }
        public double Price { get; set; }
        public int Quantity { get; set; }
        public double SubTotal { get; set; }
        public IList<OrderDesignRequireFieldDto> Fields { get; set; }
        /// <summary>
        /// 设计指定要求Id
        /// </summary>
        public int Id { get; set; }
    }

    public class OrderDesignRequireFieldDto
    {
        public int FieldId { get; set; }
        public string FieldName { get; set; }

        public string FieldLabel{get;set;}
        public string Value { get; set; }
        /// <summary>
        /// 设计指定要求字段值Id
        /// </summary>
        public int Id { get; set; }
    }

    public class OrderPhotoRequire
    {
        /// <summary>
        /// 摄影指定要求
        /// </summary>
        public string PhotoRequireName { get; set; }
        /// <summary>
        /// 规格类型名称
        /// </summary>
        public string CatalogName { get; set; }
        
        /// <summary>
        /// 范片
        /// </summary>
        public IList<PhotoDto> ExamplePhotos { get; set; }
        /// <summary>
        /// 是否存在范片
        /// </summary>
        public bool HaveExamplePhoto { get { return ExamplePhotos != null && ExamplePhotos.Count > 0; } }
        public int PhotoRequireId { get; set; }
        public int CatalogId { get; set; }
        /// <summary>
        /// 摄影指定要求值Id
        /// </summary>
        public int Id { get; set; }
    }

    public class OrderProcessRequire
    {
        public int ProcessRequireId { get; set; }
        public string ProcessRequireName { get; set; }
        /// <summary>
        /// 后期指定要求值Id
        /// </summary>
        public int Id { get; set; }
    }

    /// <summary>
    /// HaveExamplePhoto below is false when RefrenceImages is null or empty, so views can test it
    /// without a null check.
    /// </summary>
    public class RepairJobDto
    {
        public int JobId { get; set; }
        public string JobName { get; set; }
        public string Description { get; set; }
        public string LeaveMessage { get; set; }
        public Api_Entites.OrderFileContainerDto Images { get; set; }

        public Api_Entites.OrderFileContainerDto CompleteImages { get; set; }
        /// <summary>
        /// 参考
        /// </summary>
        public IList<PhotoDto> RefrenceImages { get; set; }
        /// <summary>
        /// 是否存在参考图
        /// </summary>
        public bool HaveExamplePhoto { get { return this.RefrenceImages != null && this.RefrenceImages.Count() > 0; } }
    }

    public class RepairJob
    {
        /// <summary>
        /// Both lists start empty rather than null, so callers can add file tasks straight away.
        /// </summary>
        public RepairJob()
        {
            this.RequireList = new List<FileModel.FileTask>();
            this.RequireCompleteList = new List<FileModel.FileTask>();
        }
        /// <summary>
        /// 参考图
        /// </summary>
        public IList<FileModel.FileTask> RequireList { get; set; }
        /// <summary>
        /// 修片图
        /// </summary>
        public IList<FileModel.FileTask> RequireCompleteList { get; set; }
    }

    public class OrderNote
    {
        public string Note { get; set; }
        public string CreationTime { get; set; }

        /// <summary>
        /// IsLast is neither read from nor written to JSON; it stays false until code sets it after
        /// loading.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsLast { get; set; }
    }

    /// <summary>
    /// Represents one order chat message. The TypeId and UserTypeId setters keep the enum views in
    /// step. Convert parses Data into DataObject, and Job ties a transfer's outcome to StatusId.
    /// </summary>
    public class OrderChatMessage : ViewModelBase
    {
        public long OrderId { get; set; }

        public string OrderGuid { get; set; }

        public string Guid { get; set; }

        private int typeId;
        /// <summary>
        /// 消息类型
        /// </summary>
        public int TypeId
        {
            get { return typeId; }
            set
            {
                typeId = value;
                // The cast accepts any int; a value with no named member gives an unnamed enum
                // value, which the switch in Convert matches by no case and so leaves DataObject
                // null.
                this.MessageType = (Enums.MessageType)value;
            }
        }
        /// <summary>
        /// 消息类型
        /// </summary>
        public Enums.MessageType MessageType { get; private set; }

        private int userTypeId;
        /// <summary>
        /// 订单用户类型
        /// </summary>
        public int UserTypeId
        {
            get { return userTypeId; }
            set
            {
                userTypeId = value;
                this.UserType = (Enums.UserType)value;
            }
        }
        /// <summary>
        /// 订单用户类型
        /// </summary>
        public Enums.UserType UserType { get; private set; }

        /// <summary>
        /// 时间
        /// </summary>
        public string EventTime { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 消息数据
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// 消息Id
        /// </summary>
        public int Id { get; set; }

        public string Remark { get; set; }


        private int statusId;
        /// <summary>
        /// 状态Id
        /// </summary>
        public int StatusId
        {
            get { return statusId; }
            set
            {
                statusId = value;
                RaisePropertyChanged("StatusId");
            }
        }

        /// <summary>
        /// 消息实体对象
        /// </summary>
        public object DataObject { get; set; }

        /// <summary>
        /// 转换成对应的对象
        /// </summary>
        public void Convert(string rootPath = null)
        {
            // Returns early once converted or when Data is empty, so repeated calls do not
            // deserialize again; image and video messages leave DataObject null and are looked at
            // afresh on every call.
            if (this.DataObject != null || string.IsNullOrEmpty(this.Data)) return;

            switch (this.MessageType)
            {
                case Enums.MessageType.文本消息:
                    this.DataObject = Newtonsoft.Json.JsonConvert.DeserializeObject<TextMessage>(this.Data);
                    break;
                case Enums.MessageType.文件消息:
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderFileMessage>(this.Data);
                    if (data.SubFiles != null && data.SubFiles!=null&&data.SubFiles.Count > 0)
                    {
                        // Every photo in every sub-folder is given this message's Id in
                        // ChatMessageID.
                        foreach (var item in data.SubFiles)
                        {
                            foreach (var photo in item.Photos)
                            {
                                photo.ChatMessageID = this.Id;
                            }
                        }
                    }

                    //判断本地是否存在
                    if (!string.IsNullOrEmpty(data.SavePath))
                    {
                        // SavePath is taken relative to the configured order-file root, and
                        // IsExist records whether that folder exists at the moment of conversion.
                        var folderPath = System.IO.Path.Combine(GlobalContext.Current.UserConfig.OrderFileRootPath, data.SavePath);
                        data.IsExist = System.IO.Directory.Exists(folderPath);
                    }

                    // A file message without a PackageId gets StatusId 6.
                    if (string.IsNullOrEmpty(data.PackageId))
                    {
                        this.StatusId = 6;
                    }

                    this.DataObject = data;
                    break;
                case Enums.MessageType.询问消息:
                    this.DataObject = Newtonsoft.Json.JsonConvert.DeserializeObject<AskMessage>(this.Data);
                    break;
                case Enums.MessageType.图片消息:
                    break;
                case Enums.MessageType.视频消息:
                    break;
            }
        }

        private Storage.Job job;
        /// <summary>
        /// Assigning a job subscribes its handlers, after those of the previous job, or of the same
        /// job assigned again, are removed.
        /// </summary>
        public Storage.Job Job
        {
            get { return job; }
            set
            {
                // Handlers come off the old job first, so replacing a job, or assigning the same
                // job again, never leaves this message subscribed twice.
                if (job != null)
                {
                    job.OnJobSuccess -= Job_OnJobSuccess;
                    job.OnJobFault -= Job_OnJobFault;
                }
                job = value;
                RaisePropertyChanged("Job");
                if (job != null)
                {
                    job.OnJobSuccess += Job_OnJobSuccess;
                    job.OnJobFault += Job_OnJobFault;

                    // StatusId is seeded from the job: a download whose StatusId is 2 gives 4, any
                    // other download 0; a non-download job with StatusId 2 gives 5, otherwise 3.
                    if (job.Type == Storage.StorageType.Download)
                    {
                        if (job.StatusId == 2)
                        {
                            this.StatusId = 4;
                        }
                        else
                        {
                            this.StatusId = 0;
                        }
                    }
                    else
                    {
                        if (job.StatusId == 2)
                        {
                            this.StatusId = 5;
                        }
                        else
                        {
                            this.StatusId = 3;
                        }
                    }
                }
            }
        }

        private void Job_OnJobFault(Storage.Job sender, string error)
        {
            // A fault sets StatusId 4 for either direction, the same value a download job with
            // StatusId 2 produces on assignment.
            this.StatusId = 4;
        }

        private void Job_OnJobSuccess(Storage.Job sender)
        {
            this.StatusId = 1;
            // Convert does nothing if DataObject is already set, and the cast below expects an
            // OrderFileMessage, so this handler fits only file messages.
            this.Convert();

            var data = (OrderFileMessage)this.DataObject;
            //修复某些未获取到文件大小的问题
            if (data.Size == 0)
            {
                data.Size = this.job.TotalBytes;
                data.FileCount = this.job.Folder.FileCount;
            }
            // Only a download marks the files as present locally; a successful upload leaves
            // IsExist as it was.
            if (sender.Type == Storage.StorageType.Download) data.IsExist = true;
        }
    }
}
