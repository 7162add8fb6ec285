/*
 * Static wrappers for studio-side calls and studio search. Every method passes a fixed API path, a
 * payload built from its arguments (or null) and the caller's BasicParam to HttpService, and
 * returns the typed response as is. Withdrawal and RefundDeposit each carry an Sms code, and each
 * sits beside a method that requests that SMS: SendWithdrawalSms and SendRefundDepositSms.
 * CollectStudio and RemoveStudio send the same StudioId payload to opposite endpoints. Paging
 * follows the SkipCount/MaxResultCount convention used across these services.
 */
using System;
using System.Collections.Generic;
using Vallevik.Model;

namespace Vallevik.Services
{
    public class PhotoStudioService
    {
        public static ApiResponse<CustomerInfo> GetPhotoStudioInfo(BasicParam basicParam)
        {
            return HttpService.GetResponse<CustomerInfo>("/api/services/app/studio/GetStudioInfo", null, basicParam);
        }

        public static ApiResponse<List<StudioProduct>> GetPhotoStudioProduct(BasicParam basicParam)
        {
            // Takes no arguments besides BasicParam and returns the full product list in one
            // response, with no paging.
            return HttpService.GetResponse<List<StudioProduct>>("/api/services/app/studio/GetStudioProducts", null, basicParam);
        }

        public static ApiResponse SavePhotoStudioProduct(StudioProduct product, BasicParam basicParam)
        {
            // The whole StudioProduct object is sent as the payload, so every field it holds goes
            // to the update call.
            return HttpService.GetResponse("/api/services/app/studio/UpdateProduct", product, basicParam);
        }

        public static IntApiResponse RefreshProduct(long productId, BasicParam basicParam)
        {
            // The payload carries only the product id, and the reply is read as an integer
            // response.
            return HttpService.GetIntResponse("/api/services/app/studio/RefreshProduct", new { ProductId = productId }, basicParam);
        }

        /// <summary>
        /// 获取提现历史记录
        /// </summary>
        /// <param name="skipCount"></param>
        /// <param name="pageSize"></param>
        /// <param name="basicParam"></param>
        /// <returns></returns>
        public static ApiResponse<BalanceRecord> GetWithdrawList(int skipCount, int pageSize, BasicParam basicParam)
        {
            // skipCount is an item offset, not a page number: page 2 at 15 per page is skipCount
            // 15.
            return HttpService.GetResponse<BalanceRecord>("/api/services/app/studio/GetWithdrawList", new
            {
                SkipCount = skipCount,
                MaxResultCount = pageSize
            }, basicParam);
        }

        /// <summary>
        /// 获取余额账户历史记录
        /// </summary>
        /// <param name="skipCount"></param>
        /// <param name="pageSize"></param>
        /// <param name="basicParam"></param>
        /// <returns></returns>
        public static ApiResponse<BalanceRecord> GetAccountRecordList(int skipCount, int pageSize, BasicParam basicParam
            , DateTime? begin = null, DateTime? end = null)
        {
            // Same payload shape as the photographer bill query but on the studio path. A null
            // begin or end is sent as null.
            return HttpService.GetResponse<BalanceRecord>("/api/services/app/studio/GetBillList", new
            {
                SkipCount = skipCount,
                MaxResultCount = pageSize,
                BeginDateTime = begin,
                EndDateTime = end
            }, basicParam);
        }

        public static BoolApiResponse UpdateStudioInfo(Model.Api_Entites.UpdateUserInfo userInfo, BasicParam basicParam)
        {
            // Shares the UpdateUserInfo payload type with the photographer update but targets the
            // studio path.
            return HttpService.GetBoolResponse("/api/services/app/studio/UpdateStudio", userInfo, basicParam);
        }

        public static BoolApiResponse SendWithdrawalSms(BasicParam basicParam)
        {
            return HttpService.GetBoolResponse("/api/services/app/studio/SendWithdrawalSms", null, basicParam);
        }

        public static BoolApiResponse Withdrawal(double amount, string smsCode, BasicParam basicParam)
        {
            // The amount goes out as given, without the two-decimal rounding that the photographer
            // Recharge call applies.
            return HttpService.GetBoolResponse("/api/services/app/studio/Withdrawal", new { Amount = amount, Sms = smsCode }, basicParam);
        }

        public static ApiResponse<RecommendStudio> GetRecommendStudio(
            string name, int photoTypeId, int price, int photoCount, int skipCount, int pageSize, BasicParam basicParam)
        {
            // All six filters are sent exactly as passed. Price and photo count are ints here, so
            // fractional prices can't be expressed.
            return HttpService.GetResponse<RecommendStudio>("/api/services/app/order/GetRecommendationStudio", new
            {
                Name = name,
                PhotoTypeId = photoTypeId,
                Price = price,
                PhotoCount = photoCount,
                SkipCount = skipCount,
                MaxResultCount = pageSize
            }, basicParam);
        }

        public static ApiResponse<RecommendStudio> GetFavoriteStudio(int photoTypeId, int photoCount, BasicParam basicParam)
        {
            // Name is sent empty, and paging is fixed at skip 0 and max 100, so one call returns
            // at most the first 100 favourites.
            return HttpService.GetResponse<RecommendStudio>("/api/services/app/photographer/GetFavoriteStudio", new
            {
                Name = "",
                PhotoTypeId = photoTypeId,
                PhotoCount = photoCount,
                SkipCount = 0,
                MaxResultCount = 100
            }, basicParam);
        }

        public static ApiResponse CollectStudio(long studioId, BasicParam basicParam)
        {
            // Only the studio id is sent; RemoveStudio below sends the same shape to the uncollect
            // endpoint.
            return HttpService.GetResponse("/api/services/app/photographer/CollectStudio", new
            {
                StudioId = studioId
            }, basicParam);
        }

        public static ApiResponse RemoveStudio(long studioId, BasicParam basicParam)
        {
            return HttpService.GetResponse("/api/services/app/photographer/UnCollectStudio", new
            {
                StudioId = studioId            
            }, basicParam);
        }

        /// <summary>
        /// 获取影楼简要信息
        /// </summary>
        /// <param name="studioId"></param>
        /// <returns></returns>
        public static ApiResponse<StudioSimpleInfo> GetSimpleInfo(long studioId, BasicParam basicParam)
        {
            // Returns the summary record for any studio by id, not only the caller's own.
            return HttpService.GetResponse<StudioSimpleInfo>("/api/services/app/studio/GetStudioSummaryInfo", new
            {
                StudioId = studioId
            }, basicParam);
        }

        public static ApiResponse<DepositFlowNumber> PayDeposit(int typeId, BasicParam basicParam)
        {
            // typeId picks the deposit type to pay, and the reply is read as a DepositFlowNumber.
            return HttpService.GetResponse<DepositFlowNumber>("/api/services/app/studio/PayDeposit", new
            {
                TypeId = typeId,
            }, basicParam);
        }

        /// <summary>
        /// 请求退款
        /// </summary>
        /// <param name="sms"></param>
        /// <param name="basicParam"></param>
        /// <returns></returns>
        public static ApiResponse RefundDeposit(string sms, BasicParam basicParam)
        {
            // The Sms field carries the code that goes with the refund request, and no amount is
            // sent.
            return HttpService.GetResponse("/api/services/app/studio/RefundDeposit", new
            {
                Sms = sms,
            }, basicParam);
        }

        public static ApiResponse SendRefundDepositSms(BasicParam basicParam)
        {
            return HttpService.GetResponse("/api/services/app/studio/SendRefundDepositSms", null, basicParam);
        }

        public static ApiResponse<List<DepositType>> GetDepositType(BasicParam basicParam)
        {
            // The list of deposit types is fetched without a payload.
            return HttpService.GetResponse<List<DepositType>>("/api/services/app/studio/GetDepositType", null, basicParam);
        }

        public static ApiResponse SetStudioWorkStatus(bool isBusy, BasicParam basicParam)
        {
            // The last path segment comes from the flag: true calls Busy and false calls Unwanted.
            // No payload is sent.
            return HttpService.GetResponse<List<DepositType>>("/api/services/app/studio/"+(isBusy?"Busy":"Unwanted"), null, basicParam);
        }

        public static ApiResponse<Model.Api_Entites.StudioSearchResponse> GetStudioByMainPage(int? priceA, int? priceB, string key, int? photoTypeId, int pageIndex, BasicParam basicParam)
        {
            // priceA and priceB fill PriceMin and PriceMax, and any nullable filter left null goes
            // into the payload as null.
            return HttpService.GetResponse<Model.Api_Entites.StudioSearchResponse>("/api/services/app/searchEngine/SearchStudio", new
            {
                Name= key,
                MaxResultCount = pageIndex,
                PhotoTypeId = photoTypeId,
                PriceMin = priceA,
                PriceMax = priceB
            }, basicParam);
        }
    }
}
