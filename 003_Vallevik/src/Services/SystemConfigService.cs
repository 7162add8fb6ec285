/*
 * Static wrappers for lookup lists and account-maintenance calls. Each sends a fixed path and an
 * optional anonymous payload with the caller's BasicParam through HttpService. The list getters
 * send no payload and return typed lists of provinces, photo types, requirements, time
 * requirements and refuse reasons. The password-recovery calls form a sequence:
 * SendFindPwdSmsCode, then VerifyFindPwdSmsCode, then UpdateFindPwd, each passing the phone number
 * explicitly. GetServiceInfo is the call the application makes during startup.
 */
using System.Collections.Generic;
using Vallevik.Model;

namespace Vallevik.Services
{
    public class SystemConfigService
    {
        public static ApiResponse<List<Province>> GetAllProvince(BasicParam basicParam)
        {
            return HttpService.GetResponse<List<Province>>("/api/services/app/systemConfiguration/GetAllProvince",null, basicParam);
        }

        public static ApiResponse<List<PhotoType>> GetPhotoType(BasicParam basicParam)
        {
            return HttpService.GetResponse<List<PhotoType>>("/api/services/app/systemConfiguration/GetPhotoType", null, basicParam);
        }

        public static ApiResponse<List<DesignRequire>> GetDesignRequire(BasicParam basicParam)
        {
            return HttpService.GetResponse<List<DesignRequire>>("/api/services/app/systemConfiguration/GetDesignRequire", null, basicParam);
        }

        public static ApiResponse<List<CreateOrderRequire>> GetProcessRequire(BasicParam basicParam)
        {
            return HttpService.GetResponse<List<CreateOrderRequire>>("/api/services/app/systemConfiguration/GetProcessRequire", null, basicParam);
        }

        public static ApiResponse<List<PhotoRequireCatalog>> GetPhotoRequireCatalog(BasicParam basicParam)
        {
            return HttpService.GetResponse<List<PhotoRequireCatalog>>("/api/services/app/systemConfiguration/GetPhotoRequireCatalog", null, basicParam);
        }

        public static ApiResponse<ServiceInfo> GetServiceInfo(BasicParam basicParam)
        {
            // This is the only lookup here that sends a payload: the ClientType from
            // GlobalContext, so the reply can depend on the kind of client.
            return HttpService.GetResponse<ServiceInfo>("/api/services/app/systemConfiguration/GetServiceInfo", new { ClientType = GlobalContext.ClientType }, basicParam);
        }

        public static ApiResponse<List<RefuseReason>> GetRefuseReason(BasicParam basicParam)
        {
            return HttpService.GetResponse<List<RefuseReason>>("/api/services/app/systemConfiguration/GetAllRefuseReason", null, basicParam);
        }

        public static BoolApiResponse SendUpdateSmsCode(Model.Enums.UserType userType, BasicParam basicParam)
        {
            // The role segment of the path is picked from userType: one enum value selects the
            // photographer path and every other value the studio path.
            return HttpService.GetBoolResponse($"/api/services/app/{(userType == Model.Enums.UserType.影楼 ? "photographer" : "studio")}/SendModifySms"
                , null, basicParam);
        }

        public static BoolApiResponse SendUpdatePwdSmsCode(BasicParam basicParam)
        {
            return HttpService.GetBoolResponse("/api/services/app/customer/SendModifyPasswordSms", null, basicParam);
        }
        

        public static BoolApiResponse SendUpdateEmailSmsCode(BasicParam basicParam)
        {
            return HttpService.GetBoolResponse("/api/services/app/customer/SendModifyEmailSms", null, basicParam);
        }

        public static BoolApiResponse UpdateEmail(string sms, string email, BasicParam basicParam)
        {
            // The email change sends the SMS code together with the new address in one request.
            return HttpService.GetBoolResponse("/api/services/app/customer/ModifyEmail",
                new { Sms = sms, Email = email }, basicParam);
        }
            

        public static BoolApiResponse UpdatePwd(string sms, string newPassword, BasicParam basicParam)
        {
            // The new password is sent with an SMS code rather than the old password.
            return HttpService.GetBoolResponse("/api/services/app/customer/ModifyPassword",
                new { Sms = sms, Password = newPassword }, basicParam);
        }


        public static ApiResponse ModifyPassword(string password,string newPassword, BasicParam basicParam)
        {
            return HttpService.GetBoolResponse("/api/services/app/customer/ModifyPassword",
                new { Sms = password, Password = newPassword }, basicParam);
        }


        public static BoolApiResponse SendFindPwdSmsCode(string phoneNumber, BasicParam basicParam)
        {
            // The first step of password recovery takes only the phone number.
            return HttpService.GetBoolResponse("/api/services/app/customer/SendFindPassword", new { PhoneNumber = phoneNumber }, basicParam);
        }

        public static BoolApiResponse VerifyFindPwdSmsCode(string phoneNumber, string sms, BasicParam basicParam)
        {
            // The phone number is sent again with the code, because no session state links the
            // recovery steps here.
            return HttpService.GetBoolResponse("/api/services/app/customer/VerifyFindPasswordSms",
                new { PhoneNumber = phoneNumber, Sms = sms }, basicParam);
        }

        public static BoolApiResponse UpdateFindPwd(string phoneNumber, string sms, string password, BasicParam basicParam)
        {
            // The final step repeats the phone number and SMS code alongside the new password.
            return HttpService.GetBoolResponse("/api/services/app/customer/FindPassword",
                new { PhoneNumber = phoneNumber, Sms = sms,Password = password }, basicParam);
        }

        /// <summary>
        /// 获取时间要求
        /// </summary>
        /// <param name="basicParam"></param>
        /// <returns></returns>
        public static ApiResponse<System.Collections.Generic.IList<Model.TimeRequire>> GetTimeRequire(BasicParam basicParam)
        {
            // Returns an IList rather than the List that the other lookups use.
            return HttpService.GetResponse<System.Collections.Generic.IList<Model.TimeRequire>>("/api/services/app/systemConfiguration/GetTimeRequire", null, basicParam);
        }

        public static StringApiResponse GetUnAuditInfo(BasicParam basicParam)
        {
            // No payload is sent, and the reply is read as a plain string response.
            return HttpService.GetStringResponse("/api/services/app/customer/GetUnAuditInfo",null,basicParam);
        }
    }
}
