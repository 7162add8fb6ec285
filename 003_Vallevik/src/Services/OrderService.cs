using System.Collections.Generic;
using Vallevik.Model;
using Vallevik.Model.Api_Entites;

namespace Vallevik.Services
{
    /// <summary>
    /// Order endpoints; an order is named by its Guid.
    /// </summary>
    public class OrderService
    {
        private const string Path = "/api/services/app/order/";

        public static ApiResponse<OrderCreateResult> CreateOrder(CreateOrder order, BasicParam basicParam)
        {
            return HttpService.GetResponse<OrderCreateResult>(Path + "CreateOrder", order, basicParam);
        }

        /// <summary>
        /// When an order with this time require would be due, as a date text.
        /// </summary>
        public static ApiResponse<string> GetBackTime(long timeRequireId, BasicParam basicParam)
        {
            return HttpService.GetResponse<string>(Path + "GetBackTime", new { TimeRequireId = timeRequireId }, basicParam);
        }

        public static ApiResponse CancelOrder(string guid, BasicParam basicParam)
        {
            return HttpService.GetResponse(Path + "CancelOrder", new { Guid = guid }, basicParam);
        }

        public static ApiResponse<OrderInfo> GetOrderDetail(string guid, BasicParam basicParam)
        {
            return HttpService.GetResponse<OrderInfo>(Path + "GetOrderDetail", new { Guid = guid }, basicParam);
        }

        /// <summary>
        /// The badge counts of the status menus.
        /// </summary>
        public static ApiResponse<OrderCountDto> GetOrderCount(BasicParam basicParam)
        {
            return HttpService.GetResponse<OrderCountDto>(Path + "GetOrderCount", null, basicParam);
        }

        public static ApiResponse ClearOrderCount(int typeId, BasicParam basicParam)
        {
            return HttpService.GetResponse(Path + "ClearOrderCount", new { TypeId = typeId }, basicParam);
        }

        /// <summary>
        /// Orders of a status menu (null for all), by key and dates ("yyyy-MM-dd" or empty).
        /// </summary>
        public static ApiResponse<OrderResponse> SearchOrder(int? typeId, string key, string begin, string end, int skipCount, int maxResultCount, BasicParam basicParam)
        {
            return HttpService.GetResponse<OrderResponse>(Path + "SerachOrder", new
            {
                TypeId = typeId,
                Key = key,
                BeginTime = begin,
                EndTime = end,
                SkipCount = skipCount,
                MaxResultCount = maxResultCount
            }, basicParam);
        }

        public static ApiResponse<string> CancelUpload(string messageGuid, string orderGuid, BasicParam basicParam)
        {
            return HttpService.GetResponse<string>(Path + "CancelUpload", new { MessageGuid = messageGuid, OrderGuid = orderGuid }, basicParam);
        }

        /// <summary>
        /// The QR code text of the order's bill.
        /// </summary>
        public static ApiResponse<string> GetOrderPayQrCode(string guid, BasicParam basicParam)
        {
            return HttpService.GetResponse<string>(Path + "GetOrderPayQrCode", new { Guid = guid }, basicParam);
        }

        /// <summary>
        /// Asks for a repair; hasFiles says whether files to redo will be uploaded to the message,
        /// repairItems are the marks drawn on returned photos.
        /// </summary>
        public static ApiResponse<OrderChatMessage> PostRepair(string guid, string description, List<long> examplePhotoIds, bool hasFiles, BasicParam basicParam, IList<BackRepairItemInput> repairItems = null)
        {
            return HttpService.GetResponse<OrderChatMessage>(Path + "PostRepair", new
            {
                Guid = guid,
                Description = description,
                ExamplePhotoIds = examplePhotoIds,
                HasFiles = hasFiles,
                RepairItems = repairItems ?? new List<BackRepairItemInput>()
            }, basicParam);
        }

        public static ApiResponse<ComplaintBaseDataResponse> GetComplaintBaseDataList(string guid, BasicParam basicParam)
        {
            return HttpService.GetResponse<ComplaintBaseDataResponse>(Path + "GetComplaintBaseDataList", new { Guid = guid }, basicParam);
        }

        /// <summary>
        /// A 工作室 takes the order: the answer holds the files to retouch and the message the
        /// results upload to.
        /// </summary>
        public static ApiResponse<AcceptOrderInfo> AcceptOrder(string guid, BasicParam basicParam)
        {
            return HttpService.GetResponse<AcceptOrderInfo>(Path + "AcceptOrder", new { Guid = guid }, basicParam);
        }

        /// <summary>
        /// A 工作室 sends the order back, with a reason of GetAllRefuseReason.
        /// </summary>
        public static ApiResponse RefuseOrder(string guid, int reasonId, BasicParam basicParam)
        {
            return HttpService.GetResponse(Path + "RefuseOrder", new { Guid = guid, ReasonId = reasonId }, basicParam);
        }

        /// <summary>
        /// A 影楼 confirms the results; the order is settled to the 工作室.
        /// </summary>
        public static ApiResponse CompleteOrder(string guid, BasicParam basicParam)
        {
            return HttpService.GetResponse(Path + "CompleteOrder", new { Guid = guid }, basicParam);
        }

        public static ApiResponse CommentOrder(string guid, int score, string comment, BasicParam basicParam)
        {
            return HttpService.GetResponse(Path + "CommentOrder", new { Guid = guid, Score = score, Comment = comment }, basicParam);
        }

        public static ApiResponse AppendComment(string guid, string comment, BasicParam basicParam)
        {
            return HttpService.GetResponse(Path + "AppendComment", new { Guid = guid, Comment = comment }, basicParam);
        }

        public static ApiResponse CancelComplaint(string guid, BasicParam basicParam)
        {
            return HttpService.GetResponse(Path + "CancelComplaint", new { Guid = guid }, basicParam);
        }
    }
}
