/*
 * Static wrappers for photographer-account calls. Each one sends a fixed API path, an optional
 * anonymous payload and the caller's BasicParam through HttpService, and returns the response
 * object unchanged. The paged record queries pass SkipCount and MaxResultCount, so page 3 at 20
 * per page means skipCount 40. No state is kept between calls.
 */
using System;
using Vallevik.Model;

namespace Vallevik.Services
{
    public class PhotoGrapherService
    {
        public static ApiResponse<CustomerInfo> GetPhotoGrapherInfo(BasicParam basicParam)
        {
            // No payload is sent; the server identifies the photographer from what BasicParam
            // carries into HttpService.
            return HttpService.GetResponse<CustomerInfo>("/api/services/app/photographer/GetPhotographerInfo", null, basicParam);
        }

        /// <summary>
        /// 充值记录
        /// </summary>
        /// <param name="skipCount"></param>
        /// <param name="pageSize"></param>
        /// <param name="basicParam"></param>
        /// <returns></returns>
        public static ApiResponse<BalanceRecord> GetRechargeRecordList(int skipCount, int pageSize, BasicParam basicParam)
        {
            // SkipCount is an item offset and MaxResultCount the page size; recharge and bill
            // history both come back as BalanceRecord.
            return HttpService.GetResponse<BalanceRecord>("/api/services/app/photographer/GetRechargeList", new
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
            // begin and end are optional, and when left null they go into the payload as null date
            // bounds.
            return HttpService.GetResponse<BalanceRecord>("/api/services/app/photographer/GetBillList", new
            {
                SkipCount= skipCount,
                MaxResultCount = pageSize,
                BeginDateTime = begin,
                EndDateTime = end
            }, basicParam);
        }

        public static BoolApiResponse UpdatePhotoGrapherInfo(Model.Api_Entites.UpdateUserInfo userInfo, BasicParam basicParam)
        {
            return HttpService.GetBoolResponse("/api/services/app/photographer/UpdatePhotographer", userInfo, basicParam);
        }

        /// <summary>
        /// 充值
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="basicParam"></param>
        /// <returns></returns>
        public static ApiResponse<RechargeBillOutput> Recharge(double amount, BasicParam basicParam)
        {
            // Rounds the amount to two decimals before sending, so 12.3456 is sent as 12.35.
            return HttpService.GetResponse<RechargeBillOutput>("/api/services/app/photographer/Recharge", new { Amount = Math.Round(amount, 2) }, basicParam);
        }

        public static ApiResponse SubmitComplaint(Model.Api_Entites.ComplaintInfo info, BasicParam basicParam)
        {
            // Unlike the rest of this class, this call goes to the order API path, with the
            // complaint object sent as the whole payload.
            return HttpService.GetResponse("/api/services/app/order/SubmitComplaint", info, basicParam);
        }
    }
}
