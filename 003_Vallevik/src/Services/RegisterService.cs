/*
 * Wraps the three registration calls: sending an SMS code, verifying it, and creating the account.
 * Each goes through HttpService with the caller's BasicParam, and no state is kept in between.
 */
using Vallevik.Model;
using static Vallevik.Model.Enums;

namespace Vallevik.Services
{
    public class RegisterService
    {
        public static ApiResponse<CustomerResponse> Register(UserType userType,string phoneNumber, string password,string smsCode, BasicParam basicParam)
        {
            // UserType is sent as its underlying int value, not its enum name, together with the
            // phone number, password and SMS code.
            return HttpService.GetResponse<CustomerResponse>("/api/services/app/customer/Register", 
                new { UserType = (int)userType, PhoneNumber = phoneNumber, Password = password, Sms = smsCode }, basicParam);
        }

        public static BoolApiResponse SendSmsCode(UserType userType, string phoneNumber, BasicParam basicParam)
        {
            // The user type goes with the phone number here as well, cast to int the same way as
            // in Register.
            return HttpService.GetBoolResponse("/api/services/app/customer/SendRegisterSms",
                new { UserType = (int)userType,PhoneNumber = phoneNumber }, basicParam);
        }

        public static BoolApiResponse VerifyRegisterSms(string phoneNumber, string sms, BasicParam basicParam)
        {
            return HttpService.GetBoolResponse("/api/services/app/customer/VerifyRegisterSms",
                new { PhoneNumber = phoneNumber, Sms = sms }, basicParam);
        }
    }
}
