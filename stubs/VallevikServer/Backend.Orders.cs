// Stand-in for the Vallevik backend: orders (status, categories, badges, buttons, detail and
// chat), uploaded photos and folders, lookup lists and the client's logs.
using CloudSdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Qiniu.Storage;
using Qiniu.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VallevikServer
{
    public class Photo
    {
        public long Id;
        public string Key;
        public long Size;
        public string Name;
        public string Url;
        public DateTime Created = DateTime.Now;
    }

    public class Message
    {
        public long Id;
        public string Guid = System.Guid.NewGuid().ToString("N");
        /// <summary>Enums.MessageType: 1 text, 4 file, 5 ask.</summary>
        public int TypeId;
        public int UserTypeId;
        public DateTime Time = DateTime.Now;
        public string Title;
        public JObject Data = new JObject();
        public int StatusId;
        public string Remark;
        /// <summary>The uploaded folder of a file message, as the client reported it.</summary>
        public JObject Folder;
    }

    public class OrderRecord
    {
        public long Id;
        public string Guid = System.Guid.NewGuid().ToString("N");
        public string Number;
        public string Name;
        public User Photographer;
        public User Studio;
        public JObject Input;
        public JObject PhotoType;
        public JObject TimeRequire;
        /// <summary>Enums.OrderStatus: 0 上传中, 1 服务中, 2 试修中, 3 返修中, 4 完成, 5 拒单, 6 取消, 7 投诉中, 8 撤回.</summary>
        public int Status;
        /// <summary>Enums.OrderSubStatus: 10 待处理, 31 影楼上传中, 40 处理中, 50 处理完成待确认.</summary>
        public int SubStatus = 31;
        public bool IsTry;
        public double Price;
        public int Quantity;
        public double DesignTotal;
        public double Total;
        public DateTime Begin = DateTime.Now;
        public DateTime BackTime;
        public DateTime? Completed;
        public DateTime Changed = DateTime.Now;
        public int PaymentStatus;
        public Bill Bill;
        public List<Message> Chat = new List<Message>();
        public List<KeyValuePair<DateTime, string>> Events = new List<KeyValuePair<DateTime, string>>();
        public string SourceFileMessageKey;
        public string CompletedFileMessageKey;
        public bool HasComplaint;
        public JObject Complaint;
        public int StatusBeforeComplaint;
        public int Score;
        public string Comment;
        public string CommentAgain;

        public bool Unfinished => Status <= 3 || Status == 7;
    }

    public partial class BackendServer
    {
        public const string Bucket = "vallevik";
        private readonly List<OrderRecord> orders = new List<OrderRecord>();
        private readonly Dictionary<long, Photo> photos = new Dictionary<long, Photo>();
        private readonly Dictionary<string, DateTime> badgesCleared = new Dictionary<string, DateTime>();
        private long messageIds;
        public List<JObject> Logs { get; } = new List<JObject>();

        static readonly string[] StatusTexts = { "上传中", "服务中", "试修中", "返修中", "完成", "拒单", "取消", "投诉中", "撤回" };
        static readonly string[] StatusColors = { "#FF871D", "#1E90FF", "#9370DB", "#FF4500", "#2E8B57", "#DC143C", "#808080", "#B22222", "#808080" };

        static JObject Find(JToken list, long id) => (JObject)list.FirstOrDefault(t => (long)t["id"] == id);

        void Note(OrderRecord order, string text)
        {
            order.Events.Add(new KeyValuePair<DateTime, string>(DateTime.Now, text));
            order.Changed = DateTime.Now;
        }

        /// <summary>The order-list categories (TypeId of the client's status menu) an order stands in for one side.</summary>
        static int? CategoryOf(OrderRecord o, int viewer)
        {
            switch (o.Status)
            {
                case 0: return viewer == 1 ? 0 : (int?)null;
                case 1:
                case 2:
                case 3:
                    if (o.SubStatus == 50) { return 8; }
                    if (viewer == 2 && o.Status == 3) { return 9; }
                    if (viewer == 2 && o.SubStatus == 10) { return 6; }
                    return o.SubStatus == 31 ? (viewer == 1 ? 7 : (int?)null) : 7;
                case 4: return 4;
                case 5: return viewer == 1 ? 5 : (int?)null;
                default: return null;
            }
        }

        IEnumerable<OrderRecord> OrdersOf(User user) =>
            orders.Where(o => user.TypeId == 1 ? o.Photographer == user : o.Studio == user && o.Status != 0);

        OrderRecord OrderOf(Call c, string name = "Guid")
        {
            var order = orders.FirstOrDefault(o => o.Guid == c.Str(name) && (o.Photographer == c.User || o.Studio == c.User));
            if (order == null) { throw new ApiException("订单不存在"); }
            return order;
        }

        static object Button(OrderRecord o, int id, string text) =>
            new { id, text, backgroundColor = "#FFFFFF", foregroundColor = "#333333", borderColor = "#CCCCCC", orderGuid = o.Guid };

        /// <summary>The row buttons: 1 cancel upload, 2 退单, 3 accept, 4 processing done, 5 download, 6 repair, 7 complete.</summary>
        static List<object> ButtonsOf(OrderRecord o, int viewer)
        {
            var buttons = new List<object>();
            bool inService = o.Status >= 1 && o.Status <= 3;
            if (viewer == 1)
            {
                if (o.Status == 0) { buttons.Add(Button(o, 1, "取消上传")); }
                if (inService && o.SubStatus == 10) { buttons.Add(Button(o, 2, "撤单")); }
                if (inService && o.SubStatus == 50) { buttons.AddRange(new[] { Button(o, 5, "下载"), Button(o, 6, "返修"), Button(o, 7, "完成") }); }
                if (o.Status == 4) { buttons.Add(Button(o, 5, "下载")); }
            }
            else
            {
                if (inService && o.SubStatus == 10) { buttons.Add(Button(o, 3, "确认预约")); }
                if (inService && o.SubStatus == 10 && o.Status != 3) { buttons.Add(Button(o, 2, "退单")); }
                if (inService && o.SubStatus == 40) { buttons.Add(Button(o, 4, "后期处理完成")); }
            }
            return buttons;
        }

        object OrderItemOf(OrderRecord o, int viewer) => new
        {
            guid = o.Guid,
            name = o.Name,
            orderNumber = o.Number,
            orderTotal = o.Total,
            photoTypeName = o.PhotoType["name"],
            timeRequire = o.TimeRequire["name"],
            studioId = o.Studio.Id,
            studioName = o.Studio.Name,
            studioNumber = o.Studio.Code.ToString(),
            photoGrapherId = o.Photographer.Id,
            photoGrapherName = o.Photographer.Name,
            photoGrapherNumber = o.Photographer.Code.ToString(),
            customerName = viewer == 1 ? o.Studio.Name : o.Photographer.Name,
            customerCode = (viewer == 1 ? o.Studio : o.Photographer).Code.ToString(),
            beginTime = o.Begin,
            backTime = o.BackTime.ToString("yyyy-MM-dd HH:mm"),
            finishTime = o.Completed?.ToString("yyyy-MM-dd HH:mm"),
            photoCount = PhotoCount(o),
            quantity = o.Quantity,
            statusId = o.Status,
            subStatusId = o.SubStatus,
            statusText = StatusTexts[o.Status],
            statusColor = StatusColors[o.Status],
            typeText = o.IsTry ? "试修" : "正式",
            typeColor = o.IsTry ? "#9370DB" : "#1E90FF",
            price = o.Price,
            timeLeft = o.Unfinished ? (int?)Math.Max(0, (int)(o.BackTime - DateTime.Now).TotalMinutes) : null,
            sourceFileMessageKey = o.SourceFileMessageKey,
            completedFileMessageKey = o.CompletedFileMessageKey,
            buttonVisibility = ButtonsOf(o, viewer)
        };

        static int PhotoCount(OrderRecord o)
        {
            var source = o.Chat.FirstOrDefault(m => m.Guid == o.SourceFileMessageKey);
            return source == null ? 0 : (int?)source.Data["fileCount"] ?? 0;
        }

        object ChatOf(OrderRecord o, Message m) => new
        {
            id = m.Id,
            orderId = o.Id,
            orderGuid = o.Guid,
            guid = m.Guid,
            typeId = m.TypeId,
            userTypeId = m.UserTypeId,
            eventTime = m.Time.ToString("yyyy-MM-dd HH:mm:ss"),
            title = m.Title,
            data = m.Data.ToString(Formatting.None),
            statusId = m.StatusId,
            remark = m.Remark
        };

        object OrderInfoOf(OrderRecord o, int viewer)
        {
            var input = o.Input;
            return new
            {
                id = o.Id,
                name = o.Name,
                guid = o.Guid,
                orderNumber = o.Number,
                timeRequireId = o.TimeRequire["id"],
                timeRequireName = o.TimeRequire["name"],
                studioId = o.Studio.Id,
                studioName = o.Studio.Name,
                studioNumber = o.Studio.Code.ToString(),
                photoGrapherId = o.Photographer.Id,
                photographerName = o.Photographer.Name,
                photoGrapherNumber = o.Photographer.Code.ToString(),
                price = o.Price,
                quantity = o.Quantity,
                photoCount = PhotoCount(o),
                photoTypeId = o.PhotoType["id"],
                photoTypeName = o.PhotoType["name"],
                isTry = o.IsTry,
                beginTime = o.Begin,
                backTime = o.BackTime.ToString("yyyy-MM-dd HH:mm"),
                completedTime = o.Completed,
                orderTotal = o.Total,
                designSubTotal = o.DesignTotal,
                photoSubTotal = Math.Round(o.Total - o.DesignTotal, 2),
                remark = (string)input["remark"],
                paymentStatusId = o.PaymentStatus,
                score = o.Score,
                comment = o.Comment,
                commentAgain = o.CommentAgain,
                canCancelComplaint = viewer == 1 && o.Status == 7,
                complaintReason = o.Complaint == null ? null : Find(Data["complaintReasons"], (long)o.Complaint["reasonId"])?["name"],
                complaintHope = o.Complaint == null ? null : Find(Data["complaintHopes"], (long)o.Complaint["hopeId"])?["name"],
                canSubmitRepairJob = viewer == 1 && o.SubStatus == 50 && o.Status >= 1 && o.Status <= 3,
                canComplaint = viewer == 1 && !o.HasComplaint && (o.Status == 4 || o.SubStatus == 50),
                hasComplaint = o.HasComplaint,
                processRequire = (input["processRequire"] as JArray ?? new JArray()).Select(p => new
                {
                    processRequireId = p["processRequireId"],
                    processRequireName = Find(Data["processRequires"], (long)p["processRequireId"])?["name"]
                }).ToList(),
                photoRequire = (input["photoRequire"] as JArray ?? new JArray()).Select(p =>
                {
                    var catalog = Find(Data["photoRequireCatalogs"], (long)p["catalogId"]);
                    return new
                    {
                        catalogId = p["catalogId"],
                        catalogName = catalog?["name"],
                        photoRequireId = p["photoRequireId"],
                        photoRequireName = catalog == null ? null : Find(catalog["items"], (long)p["photoRequireId"])?["name"],
                        examplePhotos = (p["examplePhotos"] as JArray ?? new JArray()).Select(e => PhotoOf((long)e["photoId"])).Where(e => e != null).ToList()
                    };
                }).ToList(),
                designRequire = (input["designRequire"] as JArray ?? new JArray()).Select(d =>
                {
                    var require = Find(Data["designRequires"], (long)d["requireId"]);
                    return new
                    {
                        requireId = d["requireId"],
                        requireName = require?["name"],
                        usePrice = require?["usePrice"],
                        useQuantity = require?["useQuantity"],
                        price = d["price"],
                        quantity = d["quantity"],
                        subTotal = (double)d["price"] * (int)d["quantity"],
                        fields = (d["fields"] as JArray ?? new JArray()).Select(f => new
                        {
                            fieldId = f["fieldId"],
                            fieldLabel = require == null ? null : Find(require["fields"], (long)f["fieldId"])?["label"],
                            value = f["value"]
                        }).ToList()
                    };
                }).ToList(),
                events = o.Events.Select((e, i) => new { note = e.Value, creationTime = e.Key.ToString("yyyy-MM-dd HH:mm:ss"), isLast = i == o.Events.Count - 1 }).ToList(),
                chat = o.Chat.Select(m => ChatOf(o, m)).ToList(),
                sourceFileMessageKey = o.SourceFileMessageKey,
                completedFileMessageKey = o.CompletedFileMessageKey
            };
        }

        Message AddFileMessage(OrderRecord order, int userType, string title)
        {
            var message = new Message { Id = ++messageIds, TypeId = 4, UserTypeId = userType, Title = title, StatusId = 6 };
            message.Data = new JObject { ["fileCount"] = 0, ["size"] = 0, ["subFiles"] = new JArray() };
            order.Chat.Add(message);
            return message;
        }

        /// <summary>The client's folder (name, Size, folders, images[photoId, size, name]) as a file package.</summary>
        JObject PackageOf(JObject folder)
        {
            return new JObject
            {
                ["name"] = folder["name"],
                ["size"] = folder["Size"] ?? folder["size"],
                ["folders"] = new JArray((folder["folders"] as JArray ?? new JArray()).Select(f => PackageOf((JObject)f))),
                ["images"] = new JArray((folder["images"] as JArray ?? new JArray()).Select(i => new JObject
                {
                    ["photoId"] = i["photoId"],
                    ["name"] = i["name"],
                    ["size"] = i["size"],
                    ["url"] = PhotoUrl((long)i["photoId"]),
                    ["creationTimeString"] = photos[(long)i["photoId"]].Created.ToString("yyyy-MM-dd HH:mm:ss"),
                    ["thumbnailUrl"] = PhotoUrl((long)i["photoId"])
                }))
            };
        }

        /// <summary>A file message's folder as the client downloads it, under its save path.</summary>
        static JObject FilePackageOf(Message message)
        {
            var package = (JObject)message.Folder.DeepClone();
            package["savePath"] = message.Data["savePath"];
            package["isFullImage"] = true;
            package["key"] = message.Guid;
            return package;
        }

        static IEnumerable<JToken> ImagesOf(JObject folder) =>
            (folder["images"] as JArray ?? new JArray()).Concat((folder["folders"] as JArray ?? new JArray()).SelectMany(f => ImagesOf((JObject)f)));

        void RegisterOrders()
        {
            foreach (var lookup in new[] { "GetAllProvince:provinces", "GetPhotoType:photoTypes", "GetDesignRequire:designRequires", "GetProcessRequire:processRequires",
                "GetPhotoRequireCatalog:photoRequireCatalogs", "GetAllRefuseReason:refuseReasons", "GetTimeRequire:timeRequires" })
            {
                var names = lookup.Split(':');
                On("systemConfiguration/" + names[0], c => Data[names[1]], true);
            }
            On("systemConfiguration/GetServiceInfo", c => Data["serviceInfo"], true);
            On("log/SendClickReport", c => { Logs.Add(c.Body); return null; }, true);
            On("log/SendErrorReport", c => { Logs.Add(c.Body); return null; }, true);

            On("file/GetQiniuInfo", c =>
            {
                var policy = new PutPolicy { Scope = Bucket };
                policy.SetExpires(3600);
                return new { uploadToken = Auth.createUploadToken(policy, new Mac("vallevik", "stand-in")), domain = Address.Substring("http://".Length) + "/" + Bucket };
            });
            On("file/CreatePhoto", c =>
            {
                var key = c.Str("key");
                if (string.IsNullOrEmpty(key) || !File.Exists(LocalObjectStore.ObjectPath(Bucket, key))) { throw new ApiException("文件未上传"); }
                var photo = new Photo { Id = photos.Count + 1, Key = key, Size = c.Long("size"), Name = c.Str("Name"), Url = Address + "/" + Bucket + "/" + key };
                photos[photo.Id] = photo;
                return photo.Id;
            });
            On("file/UploadComplete", c =>
            {
                var order = OrderOf(c, "OrderGuid");
                var message = order.Chat.FirstOrDefault(m => m.Guid == c.Str("MessageGuid") && m.TypeId == 4);
                var folder = c["folder"] as JObject;
                if (message == null || folder == null) { throw new ApiException("上传消息不存在"); }
                var images = ImagesOf(folder).ToList();
                if (images.Any(i => !photos.ContainsKey((long)i["photoId"]))) { throw new ApiException("有文件未上传完成"); }
                message.Folder = PackageOf(folder);
                message.StatusId = 1;
                message.Data["packageId"] = message.Guid;
                message.Data["savePath"] = Path.Combine(order.Number, message.Title);
                message.Data["fileCount"] = images.Count;
                message.Data["size"] = images.Sum(i => (long)i["size"]);
                message.Data["subFiles"] = new JArray(new JObject { ["title"] = message.Title, ["photos"] = new JArray(images.Select(i => JObject.FromObject(PhotoOf((long)i["photoId"])))) });
                if (message.UserTypeId == 2)
                {
                    order.SubStatus = 50;
                    order.CompletedFileMessageKey = message.Guid;
                }
                if (order.Status == 0) { order.Status = order.IsTry ? 2 : 1; }
                if (order.SubStatus == 31) { order.SubStatus = 10; }
                Note(order, message.Title + "上传完成");
                return null;
            });

            On("file/GetFilePackage", c =>
            {
                var order = OrderOf(c, "OrderGuid");
                var message = order.Chat.FirstOrDefault(m => m.Guid == c.Str("MessageGuid") && m.Folder != null);
                if (message == null) { throw new ApiException("文件不存在"); }
                return FilePackageOf(message);
            });
            On("order/AcceptOrder", c =>
            {
                var order = OrderOf(c);
                if (c.User != order.Studio || order.Status < 1 || order.Status > 3 || order.SubStatus != 10) { throw new ApiException("当前状态不能接单"); }
                var source = order.Chat.LastOrDefault(m => m.UserTypeId == 1 && m.Folder != null);
                var results = AddFileMessage(order, 2, order.Status == 3 ? "返修完成件" : "完成件");
                order.SubStatus = 40;
                Note(order, "工作室已接单");
                return new { filePackage = FilePackageOf(source), message = ChatOf(order, results) };
            });
            On("order/RefuseOrder", c =>
            {
                var order = OrderOf(c);
                if (c.User != order.Studio || order.Status < 1 || order.Status > 2 || order.SubStatus != 10) { throw new ApiException("当前状态不能退单"); }
                var reason = Find(Data["refuseReasons"], c.Long("ReasonId"));
                if (reason == null) { throw new ApiException("请选择退单原因"); }
                order.Status = 5;
                Note(order, "工作室退单：" + reason["name"]);
                return null;
            });
            On("order/CompleteOrder", c =>
            {
                var order = OrderOf(c);
                if (c.User != order.Photographer || order.SubStatus != 50 || order.Status < 1 || order.Status > 3) { throw new ApiException("当前状态不能完成订单"); }
                order.Status = 4;
                order.SubStatus = 20;
                order.Completed = DateTime.Now;
                if (order.PaymentStatus == 1)
                {
                    order.Studio.Balance += order.Total;
                    NewBill(order.Studio, "movement", 5, "订单收入", 1, order.Total, true).Order = order;
                }
                Note(order, "订单已完成");
                return null;
            });
            On("order/CommentOrder", c =>
            {
                var order = OrderOf(c);
                if (c.User != order.Photographer || order.Status != 4 || order.Score != 0) { throw new ApiException("当前状态不能评价"); }
                if (c.Int("Score") < 1 || c.Int("Score") > 5) { throw new ApiException("请选择评分"); }
                order.Score = c.Int("Score");
                order.Comment = c.Str("Comment");
                Note(order, "影楼已评价");
                return null;
            });
            On("order/AppendComment", c =>
            {
                var order = OrderOf(c);
                if (c.User != order.Photographer || order.Score == 0 || order.CommentAgain != null) { throw new ApiException("当前状态不能追加评价"); }
                order.CommentAgain = c.Str("Comment");
                Note(order, "影楼追加评价");
                return null;
            });
            On("order/CancelComplaint", c =>
            {
                var order = OrderOf(c);
                if (c.User != order.Photographer || order.Status != 7) { throw new ApiException("当前没有可撤销的投诉"); }
                order.Status = order.StatusBeforeComplaint;
                Note(order, "影楼撤销投诉");
                return null;
            });
            On("order/CreateOrder", c =>
            {
                var photographer = As(c, 1);
                var studio = Studio(c.Long("studioId"));
                var photoType = Find(Data["photoTypes"], c.Long("photoTypeId"));
                var timeRequire = Find(Data["timeRequires"], c.Long("timeRequireId"));
                if (photoType == null || timeRequire == null) { throw new ApiException("请选择照片类型和时间要求"); }
                if (c.Int("quantity") <= 0) { throw new ApiException("请输入照片数量"); }
                bool isTry = c.Bool("isTry");
                if (!isTry && c.Dbl("price") <= 0) { throw new ApiException("请输入单价"); }
                double multiplier = (double)timeRequire["price"] == 0 ? 1 : (double)timeRequire["price"];
                double design = (c["designRequire"] as JArray ?? new JArray()).Sum(d => (double)d["price"] * (int)d["quantity"]);
                var order = new OrderRecord
                {
                    Id = orders.Count + 1,
                    Number = DateTime.Now.ToString("yyyyMMdd") + (orders.Count + 1).ToString("D5"),
                    Name = c.Str("name"),
                    Photographer = photographer,
                    Studio = studio,
                    Input = c.Body,
                    PhotoType = photoType,
                    TimeRequire = timeRequire,
                    IsTry = isTry,
                    Price = c.Dbl("price"),
                    Quantity = c.Int("quantity"),
                    DesignTotal = Math.Round(design, 2),
                    Total = Math.Round((c.Dbl("price") * c.Int("quantity") + design) * multiplier, 2),
                    BackTime = DateTime.Now.AddHours((int)timeRequire["useHours"])
                };
                var reference = orders.FirstOrDefault(o => o.Guid == c.Str("referenceOrderGuid") && o.Photographer == photographer && o.Status == 5);
                var message = AddFileMessage(order, 1, "原片");
                order.SourceFileMessageKey = message.Guid;
                if (reference != null)
                {
                    // A returned order dispatched again keeps its uploaded originals.
                    var source = reference.Chat.First(m => m.Guid == reference.SourceFileMessageKey);
                    message.Data = (JObject)source.Data.DeepClone();
                    message.Folder = (JObject)source.Folder?.DeepClone();
                    message.StatusId = 1;
                    order.Status = isTry ? 2 : 1;
                    order.SubStatus = 10;
                    reference.Status = 8;
                    Note(reference, "已重新派单");
                }
                order.Bill = NewBill(photographer, "order", 2, "订单付费", 2, order.Total, false);
                order.Bill.Order = order;
                Note(order, "创建订单");
                orders.Add(order);
                return new { orderGuid = order.Guid, message = ChatOf(order, message), qrCode = QrCodeOf(order.Bill), orderTotal = order.Total, errorCode = 0 };
            });
            On("order/GetBackTime", c =>
            {
                var timeRequire = Find(Data["timeRequires"], c.Long("TimeRequireId"));
                if (timeRequire == null) { throw new ApiException("时间要求不存在"); }
                return DateTime.Now.AddHours((int)timeRequire["useHours"]).ToString("yyyy-MM-dd HH:mm:ss");
            });
            On("order/SerachOrder", c =>
            {
                int? typeId = c.IntOrNull("TypeId");
                DateTime begin, end;
                var found = OrdersOf(c.User).Where(o =>
                    (typeId == null || CategoryOf(o, c.User.TypeId) == typeId)
                    && (string.IsNullOrEmpty(c.Str("Key")) || (o.Name ?? "").Contains(c.Str("Key")) || o.Number.Contains(c.Str("Key")))
                    && (!DateTime.TryParse(c.Str("BeginTime"), out begin) || o.Begin >= begin.Date)
                    && (!DateTime.TryParse(c.Str("EndTime"), out end) || o.Begin < end.Date.AddDays(1)))
                    .OrderByDescending(o => o.Begin).ToList();
                return new
                {
                    totalCount = found.Count,
                    items = found.Skip(c.Int("SkipCount")).Take(c.Int("MaxResultCount") > 0 ? c.Int("MaxResultCount") : 10).Select(o => OrderItemOf(o, c.User.TypeId)).ToList()
                };
            });
            On("order/GetOrderCount", c =>
            {
                var result = new JObject();
                foreach (var category in new int?[] { null, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 })
                {
                    badgesCleared.TryGetValue(c.User.Id + ":" + category, out var cleared);
                    result[category == null ? "allCount" : "count" + category] = OrdersOf(c.User)
                        .Count(o => o.Changed > cleared && (category == null || CategoryOf(o, c.User.TypeId) == category));
                }
                return result;
            });
            On("order/ClearOrderCount", c => { badgesCleared[c.User.Id + ":" + c.IntOrNull("TypeId")] = DateTime.Now; return null; });
            On("order/GetOrderDetail", c => OrderInfoOf(OrderOf(c), c.User.TypeId));
            On("order/CancelOrder", c =>
            {
                var order = OrderOf(c);
                if (c.User != order.Photographer || !(order.Status == 5 || (order.Status >= 1 && order.Status <= 2 && order.SubStatus == 10)))
                {
                    throw new ApiException("当前状态不能取消订单");
                }
                order.Status = 6;
                Note(order, "订单已取消");
                return null;
            });
            On("order/CancelUpload", c =>
            {
                var order = OrderOf(c, "OrderGuid");
                var message = order.Chat.FirstOrDefault(m => m.Guid == c.Str("MessageGuid") && m.TypeId == 4 && m.StatusId == 6);
                if (message == null) { throw new ApiException("没有正在上传的文件"); }
                order.Chat.Remove(message);
                if (order.Status == 0) { order.Status = 6; }
                else if (order.SubStatus == 31) { order.SubStatus = 10; }
                Note(order, "已取消上传");
                return "已取消上传";
            });
            On("order/GetOrderPayQrCode", c =>
            {
                var order = OrderOf(c);
                if (order.PaymentStatus == 1) { throw new ApiException("订单已支付"); }
                return QrCodeOf(order.Bill);
            });
            On("order/PostRepair", c =>
            {
                var order = OrderOf(c);
                if (c.User != order.Photographer || order.SubStatus != 50) { throw new ApiException("当前状态不能返修"); }
                order.Status = 3;
                Message message;
                if (c.Bool("HasFiles"))
                {
                    message = AddFileMessage(order, 1, "返修件");
                    order.SubStatus = 31;
                }
                else
                {
                    message = new Message { Id = ++messageIds, TypeId = 1, UserTypeId = 1, Title = "返修要求", StatusId = 1 };
                    order.Chat.Add(message);
                    order.SubStatus = 10;
                }
                message.Remark = c.Str("Description");
                message.Data["content"] = c.Str("Description");
                message.Data["repairItems"] = c["RepairItems"] ?? new JArray();
                message.Data["examplePhotos"] = new JArray((c["ExamplePhotoIds"] as JArray ?? new JArray()).Select(id => JObject.FromObject(PhotoOf((long)id) ?? new object())));
                Note(order, "申请返修");
                return ChatOf(order, message);
            });
            On("order/GetComplaintBaseDataList", c =>
            {
                var order = OrderOf(c);
                return new
                {
                    reasons = Data["complaintReasons"],
                    hopes = Data["complaintHopes"],
                    maxRefoundMoney = Math.Round(order.Total * (1 - (double)Data["serviceFeeRate"]), 2)
                };
            });
            On("order/SubmitComplaint", c =>
            {
                var order = OrderOf(c, "orderId");
                if (c.User != order.Photographer || order.HasComplaint || !(order.Status == 4 || order.SubStatus == 50)) { throw new ApiException("当前状态不能投诉"); }
                if (c.Dbl("hopeRefundAmount") > Math.Round(order.Total * (1 - (double)Data["serviceFeeRate"]), 2)) { throw new ApiException("退款金额超出上限"); }
                order.Complaint = c.Body;
                order.HasComplaint = true;
                order.StatusBeforeComplaint = order.Status;
                order.Status = 7;
                Note(order, "影楼发起投诉");
                return null;
            });
        }
    }
}
