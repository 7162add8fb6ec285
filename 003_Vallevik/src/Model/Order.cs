/*
 * Holds one order entry: identifiers, studio, photographer and customer details, times, counts,
 * prices, status text and colours, and the buttons attached to the order. The integer StatusId and
 * SubStatusId are cast into OrderStatus and OrderSubStatus, and those are the properties that
 * raise change notices. ButtonVisibility holds the order's OrderCommand buttons and keeps
 * OrderCommandCount at their number. TaskStatus, ErrorMsg and RunningJob hold the state of work
 * attached to the order. OrderCommand describes each button's id, text and colours.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Vallevik.Storage;

namespace Vallevik.Model
{
    public class Order : GalaSoft.MvvmLight.ViewModelBase
    {
        public string LogoUrl
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }



        public string OrderNumber
        {
            get;
            set;
        }

        /// <summary>
        /// 原片上传的文件夹 日期+编号
        /// </summary>
        public string Guid
        {
            get;
            set;
        }
        /// <summary>
        /// 报价
        /// </summary>
        public double OrderTotal
        {
            get;
            set;
        }

        /// <summary>
        /// 订单摄影类型名称
        /// </summary>
        public string PhotoTypeName
        {
            get;
            set;
        }

        /// <summary>
        /// 要求完工时间
        /// </summary>
        public string TimeRequire
        {
            get;
            set;
        }

        /// <summary>
        /// 显示时间文字颜色
        /// </summary>
        public string TimeRequireColor
        {
            get;
            set;
        }

        /// <summary>
        /// 工作室Id
        /// </summary>
        public int StudioId
        {
            get;
            set;
        }

        /// <summary>
        /// 工作室名称
        /// </summary>
        public string StudioName
        {
            get;
            set;
        }

        public string StudioNumber
        {
            get;
            set;
        }

        /// <summary>
        /// 摄影师Id
        /// </summary>
        public int PhotoGrapherId
        {
            get;
            set;
        }

        /// <summary>
        /// 摄影师号
        /// </summary>
        public string PhotoGrapherNumber
        {
            get;
            set;
        }

        /// <summary>
        /// 摄影师姓名
        /// </summary>
        public string PhotoGrapherName
        {
            get;
            set;
        }

        /// <summary>
        /// 客名权姓名
        /// </summary>
        public string CustomerName
        {
            get;
            set;
        }

        /// <summary>
        /// 客户编号
        /// </summary>
        public string CustomerCode
        {
            get;
            set;
        }

        /// <summary>
        /// 接受开始时间
        /// </summary>
        public DateTime? BeginTime
        {
            // BeginTime is the only nullable DateTime here; TimeRequire, BackTime and FinishTime
            // are plain strings whose format depends on whoever sets them.
            get;
            set;
        }

        /// <summary>
        /// 返修时间
        /// </summary>
        public string BackTime
        {
            get;
            set;
        }

        /// <summary>
        /// 完成时间
        /// </summary>
        public string FinishTime
        {
            get;
            set;
        }

        /// <summary>
        /// 照片数量
        /// </summary>
        public int PhotoCount
        {
            get;
            set;
        }

        /// <summary>
        /// 订单数量
        /// </summary>
        public int Quantity
        {
            get;
            set;
        }

        /// <summary>
        /// 服务端返回的ID
        /// </summary>
        private int statusId;
        /// <summary>
        /// 订单状态,有情况可能导致数据返回错误
        /// </summary>
        public int StatusId
        {
            get
            {
                return statusId;
            }
            set
            {
                // Setting StatusId raises no change for StatusId itself. The cast below sets
                // OrderStatus, which does raise one.
                this.statusId = value;
                // There is no range check. For example, 4 gives 完成, 0 gives 上传中, and a number such
                // as 9 gives an unnamed enum value that matches none of the named states.
                this.OrderStatus = (Enums.OrderStatus)value;
            }
        }

        /// <summary>
        /// 订单状态
        /// </summary>
        private Enums.OrderStatus orderStatus;
        /// <summary>
        /// 订单状态
        /// </summary>
        public Enums.OrderStatus OrderStatus
        {
            get
            {
                return this.orderStatus;
            }
            set
            {
                // Setting OrderStatus directly leaves StatusId at its old number, so the two agree
                // only when StatusId was set last.
                this.orderStatus = value;
                RaisePropertyChanged("OrderStatus");
            }
        }

        /// <summary>
        /// 服务端返回的ID
        /// </summary>
        private int subStatusId;
        /// <summary>
        /// 20，完成，10，未处理，30，订单上传中
        /// </summary>
        public int SubStatusId
        {
            get
            {
                return subStatusId;
            }
            set
            {
                this.subStatusId = value;
                // Example: 31 becomes 影楼上传中, while a number such as 15, which no member has,
                // yields an unnamed value.
                this.OrderSubStatus = (Enums.OrderSubStatus)value;
            }
        }

        /// <summary>
        /// 订单子状态
        /// </summary>
        private Enums.OrderSubStatus orderSubStatus;
        /// <summary>
        /// 订单子状态
        /// </summary>
        public Enums.OrderSubStatus OrderSubStatus
        {
            get
            {
                return this.orderSubStatus;
            }
            set
            {
                // As with OrderStatus, assigning this property directly does not update
                // SubStatusId.
                this.orderSubStatus = value;
                RaisePropertyChanged("OrderSubStatus");
            }
        }


        /// <summary>
        /// 服务端返回状态的文本
        /// </summary>
        private string statusText;
        /// <summary>
        /// 订单状态文本
        /// </summary>
        public string StatusText
        {
            get
            {
                return this.statusText;
            }
            set
            {
                // StatusText and StatusColor are independent of OrderStatus; nothing here derives
                // the text or colour from the enum.
                this.statusText = value;
                RaisePropertyChanged("StatusText");
            }
        }

        /// <summary>
        /// 订单状态颜色，评估，处理中，待上传，上传中，下载完成待确认
        /// </summary>
        private string statusColor;
        /// <summary>
        /// 订单状态颜色，评估，处理中，待上传，上传中，下载完成待确认
        /// </summary>
        public string StatusColor
        {
            get
            {
                return this.statusColor;
            }
            set
            {
                this.statusColor = value;
                RaisePropertyChanged("StatusColor");
            }
        }


        /// <summary>
        /// 服务端返回订单类型的文本
        /// </summary>
        private string typeText;
        /// <summary>
        /// 订单类型，正式订单或者试修订单
        /// </summary>
        public string TypeText
        {
            get
            {
                return this.typeText;
            }
            set
            {
                this.typeText = value;
                RaisePropertyChanged("TypeText");
            }
        }


        /// <summary>
        /// 订单类型颜色，试修订单和正式订单
        /// </summary>
        private string typeColor;
        /// <summary>
        /// 订单类型颜色，试修订单和正式订单
        /// </summary>
        public string TypeColor
        {
            get
            {
                return this.typeColor;
            }
            set
            {
                this.typeColor = value;
                RaisePropertyChanged("TypeColor");
            }
        }

        /// <summary>
        /// 订单详情
        /// </summary>
        public OrderInfo OrderInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 任务状态
        /// </summary>
        private Enums.TaskStatus taskStatus;
        /// <summary>
        /// 任务状态
        /// </summary>
        public Enums.TaskStatus TaskStatus
        {
            get
            {
                return this.taskStatus;
            }
            set
            {
                // Holds an Enums.TaskStatus value. Nothing here ties it to RunningJob or ErrorMsg.
                this.taskStatus = value;
                RaisePropertyChanged("TaskStatus");
            }
        }

        /// <summary>
        /// 错误消息
        /// </summary>
        private string errorMsg;
        /// <summary>
        /// 错误消息
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                return this.errorMsg;
            }
            set
            {
                this.errorMsg = value;
                RaisePropertyChanged("ErrorMsg");
            }
        }

        /// <summary>
        /// 剩余返修时间
        /// </summary>
        public int? TimeLeft
        {
            // Because TimeLeft is nullable, null and 0 are separate values here.
            get;
            set;
        }

        /// <summary>
        /// 是否显示下载按钮
        /// </summary>
        public bool ShowFlag
        {
            get;
            set;
        }

        /// <summary>
        /// 价格
        /// </summary>
        public double Price
        {
            // OrderTotal and Price are separate values, and nothing in this class relates them.
            get;
            set;
        }

        /// <summary>
        /// 源文件拥挤Key
        /// </summary>
        public string SourceFileMessageKey { get; set; }

        /// <summary>
        /// 完成文件拥挤Key
        /// </summary>
        public string CompletedFileMessageKey
        {
            get;
            set;
        }

        /// <summary>
        /// 按键颜色
        /// </summary>
        private ObservableCollection<OrderCommand> buttonVisibility;
        /// <summary>
        /// 按键颜色
        /// </summary>
        public ObservableCollection<OrderCommand> ButtonVisibility
        {
            get
            {
                return this.buttonVisibility;
            }
            set
            {
                // The field is set before the notice, so handlers see the new collection; the
                // count is refreshed afterwards.
                this.buttonVisibility = value;
                RaisePropertyChanged("ButtonVisibility");

                // Count() returns the collection's size, and a null collection gives 0. Adding to
                // or removing from the current collection later does not refresh this number; only
                // assigning a new collection does.
                this.OrderCommandCount = value == null ? 0 : value.Count();
            }
        }
        /// <summary>
        /// 按钮数量
        /// </summary>
        private int orderCommandCount;
        /// <summary>
        /// 按钮数量
        /// </summary>
        public int OrderCommandCount
        {
            get
            {
                return this.orderCommandCount;
            }
            // Because the setter is private, the count changes only through ButtonVisibility.
            private set
            {
                this.orderCommandCount = value;
                RaisePropertyChanged("OrderCommandCount");
            }
        }

        /// <summary>
        /// 正在执行的任务
        /// </summary>
        private Job runningJob;
        /// <summary>
        /// 正在执行的任务
        /// </summary>
        public Job RunningJob
        {
            get
            {
                return this.runningJob;
            }
            set
            {
                this.runningJob = value;
                RaisePropertyChanged("RunningJob");
            }
        }
    }

    /// <summary>
    /// 订单列表里的命令集合
    /// </summary>
    public class OrderCommand
    {
        /// <summary>
        /// 命令的ID
        /// </summary>
        public int Id
        {
            // Id tells the commands apart. Text and the three colour strings describe how each
            // button is drawn.
            get;
            set;
        }

        /// <summary>
        /// 命令的文本
        /// </summary>
        public string Text
        {
            get;
            set;
        }

        /// <summary>
        /// 背景色
        /// </summary>
        public string BackgroundColor
        {
            get;
            set;
        }

        /// <summary>
        /// 前景色
        /// </summary>
        public string ForegroundColor
        {
            get;
            set;
        }

        /// <summary>
        /// 边框颜色
        /// </summary>
        public string BorderColor
        {
            get;
            set;
        }

        /// <summary>
        /// 忽略
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string OrderGuid
        {
            // JsonIgnore makes Newtonsoft.Json skip this property both when writing and when
            // reading JSON, so it holds a value only if code sets one.
            get;
            set;
        }
    }
}
