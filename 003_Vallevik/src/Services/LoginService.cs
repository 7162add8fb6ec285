using Vallevik.Model;

namespace Vallevik.Services
{
    public class LoginService
    {
        /// <summary>
        /// The user name is the phone number the account was registered with.
        /// </summary>
        public static ApiResponse<CustomerResponse> Login(string userName, string password, BasicParam basicParam)
        {
            return HttpService.GetResponse<CustomerResponse>("/api/services/app/customer/Login",
                new { UserName = userName, Password = password }, basicParam);
        }
    }
}
