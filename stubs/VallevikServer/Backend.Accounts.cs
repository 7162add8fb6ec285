// Stand-in for the Vallevik backend: accounts, SMS codes (printed on the console in place of the
// SMS gateway), sign-in tokens and profiles.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VallevikServer
{
    public class User
    {
        public long Id;
        public string Guid = System.Guid.NewGuid().ToString("N");
        public long Code;
        public int TypeId;
        public string Phone;
        public string PasswordHash;
        public string Email;
        public int CertifiedStauts;
        public string UnAuditReason;
        /// <summary>The profile fields sent by UpdatePhotographer / UpdateStudio, by their request names.</summary>
        public JObject Profile = new JObject();
        public double Balance;
        public int WorkStatus = 1;
        public HashSet<long> Favourites = new HashSet<long>();
        public int DepositStatus = 1;
        public double Deposit;
        public string Name => (string)Profile["name"] ?? Phone;
    }

    public partial class BackendServer
    {
        public JObject Data { get; }
        private readonly List<User> users = new List<User>();
        private readonly Dictionary<string, User> tokens = new Dictionary<string, User>();
        private readonly Dictionary<string, string> smsCodes = new Dictionary<string, string>();
        private readonly Dictionary<string, string> lastSms = new Dictionary<string, string>();
        private readonly Random random = new Random();

        /// <summary>The last SMS code sent to a phone, as the SMS gateway would have delivered it.</summary>
        public string SmsCode(string phone)
        {
            lock (sync) { return lastSms.TryGetValue(phone, out var code) ? code : null; }
        }

        /// <summary>What a reviewer does: certifies a user's profile, or rejects it with a reason.</summary>
        public void Review(string phone, bool approved, string reason = null)
        {
            lock (sync)
            {
                var user = users.First(u => u.Phone == phone);
                user.CertifiedStauts = approved ? 1 : 3;
                user.UnAuditReason = reason;
            }
        }

        static string Hash(string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty)));
        }

        bool SendSms(string purpose, string phone)
        {
            var code = random.Next(100000, 1000000).ToString();
            smsCodes[purpose + ":" + phone] = code;
            lastSms[phone] = code;
            Console.WriteLine("SMS to {0}: {1} ({2})", phone, code, purpose);
            return true;
        }

        void CheckSms(string purpose, string phone, string code)
        {
            if (string.IsNullOrEmpty(code) || !smsCodes.TryGetValue(purpose + ":" + phone, out var sent) || sent != code)
            {
                throw new ApiException("验证码错误");
            }
        }

        User UserByPhone(string phone) => users.FirstOrDefault(u => u.Phone == phone);

        object SignIn(User user)
        {
            var token = System.Guid.NewGuid().ToString("N");
            tokens[token] = user;
            return new { customer = CustomerOf(user), token };
        }

        static object CustomerOf(User user) => new
        {
            phoneNumber = user.Phone,
            email = user.Email,
            userName = user.Phone,
            typeId = user.TypeId,
            code = user.Code,
            certifiedStauts = user.CertifiedStauts,
            lockoutEnabled = false
        };

        string PhotoUrl(long id) => photos.TryGetValue(id, out var photo) ? photo.Url : null;

        object PhotoOf(long id) => PhotoUrl(id) == null ? null : new { id, url = PhotoUrl(id), thumbnailUrl = PhotoUrl(id) };

        List<object> PhotoList(JToken ids)
        {
            return (ids as JArray ?? new JArray()).Select(t => PhotoOf(t.Type == JTokenType.Object ? (long)t["id"] : (long)t)).Where(p => p != null).ToList();
        }

        object CustomerInfoOf(User user)
        {
            var info = (JObject)user.Profile.DeepClone();
            info["code"] = user.Code.ToString();
            info["phoneNumber"] = user.Phone;
            info["email"] = user.Email;
            info["typeId"] = user.TypeId;
            info["userType"] = user.TypeId;
            info["certifiedStauts"] = user.CertifiedStauts;
            info["balance"] = user.Balance;
            info["recognizance"] = user.Deposit;
            info["workStatus"] = user.WorkStatus;
            info["photoInfo"] = JToken.FromObject(PhotoOf((long?)user.Profile["photoId"] ?? 0) ?? new object());
            info["idCardAPhotoInfo"] = JToken.FromObject(PhotoOf((long?)user.Profile["idCardAPhotoId"] ?? 0) ?? new object());
            info["idCardBPhotoInfo"] = JToken.FromObject(PhotoOf((long?)user.Profile["idCardBPhotoId"] ?? 0) ?? new object());
            info["businessLicensePhotoInfo"] = JToken.FromObject(PhotoOf((long?)user.Profile["businessLicensePhotoId"] ?? 0) ?? new object());
            info["environmentPhotos"] = JArray.FromObject(PhotoList(user.Profile["environmentPhoto"]));
            info["demoPhotos"] = JArray.FromObject(PhotoList(user.Profile["demoPhoto"]));
            info["photoTypeQuotation"] = user.Profile["photoTypeQuotation"] ?? new JArray(Data["photoTypes"].Select(t => new JObject
            {
                ["photoType"] = t["id"], ["minPrice"] = t["minPrice"], ["maxPrice"] = t["maxPrice"]
            }));
            info["designRequireQuotation"] = user.Profile["designRequireQuotation"] ?? new JArray(Data["designRequires"].Select(d => new JObject
            {
                ["designRequireId"] = d["id"], ["price"] = d["price"]
            }));
            return info;
        }

        /// <summary>Keeps every field sent with a value; 0, null and empty mean "not sent".</summary>
        void UpdateProfile(Call call)
        {
            var user = call.User;
            if (user.CertifiedStauts == 1 || user.CertifiedStauts == 2)
            {
                CheckSms("modify", user.Phone, call.Str("sms"));
            }
            foreach (var field in call.Body.Properties().Where(p => !p.Name.Equals("sms", StringComparison.OrdinalIgnoreCase)))
            {
                var value = field.Value;
                bool empty = value.Type == JTokenType.Null || (value.Type == JTokenType.Integer && (long)value == 0)
                    || (value.Type == JTokenType.Float && (double)value == 0) || (value.Type == JTokenType.String && (string)value == "")
                    || (value.Type == JTokenType.Array && !value.HasValues);
                if (!empty) { user.Profile[char.ToLowerInvariant(field.Name[0]) + field.Name.Substring(1)] = value; }
            }
            user.CertifiedStauts = 2;
            user.UnAuditReason = null;
        }

        void RegisterAccounts()
        {
            On("customer/SendRegisterSms", c =>
            {
                if (UserByPhone(c.Str("PhoneNumber")) != null) { throw new ApiException("该手机号已注册"); }
                return SendSms("register", c.Str("PhoneNumber"));
            }, true);
            On("customer/VerifyRegisterSms", c => { CheckSms("register", c.Str("PhoneNumber"), c.Str("Sms")); return true; }, true);
            On("customer/Register", c =>
            {
                var phone = c.Str("PhoneNumber");
                CheckSms("register", phone, c.Str("Sms"));
                if (UserByPhone(phone) != null) { throw new ApiException("该手机号已注册"); }
                if (string.IsNullOrEmpty(c.Str("Password"))) { throw new ApiException("请输入密码"); }
                int type = c.Int("UserType");
                if (type != 1 && type != 2) { throw new ApiException("用户类型错误"); }
                var user = new User { Id = users.Count + 1, Code = 100000 + users.Count + 1, TypeId = type, Phone = phone, PasswordHash = Hash(c.Str("Password")) };
                users.Add(user);
                smsCodes.Remove("register:" + phone);
                return SignIn(user);
            }, true);
            On("customer/Login", c =>
            {
                var user = UserByPhone(c.Str("UserName"));
                if (user == null || user.PasswordHash != Hash(c.Str("Password"))) { throw new ApiException("用户名或密码错误"); }
                return SignIn(user);
            }, true);
            On("customer/SendFindPassword", c =>
            {
                if (UserByPhone(c.Str("PhoneNumber")) == null) { throw new ApiException("该手机号未注册"); }
                return SendSms("find", c.Str("PhoneNumber"));
            }, true);
            On("customer/VerifyFindPasswordSms", c => { CheckSms("find", c.Str("PhoneNumber"), c.Str("Sms")); return true; }, true);
            On("customer/FindPassword", c =>
            {
                var phone = c.Str("PhoneNumber");
                CheckSms("find", phone, c.Str("Sms"));
                UserByPhone(phone).PasswordHash = Hash(c.Str("Password"));
                smsCodes.Remove("find:" + phone);
                return true;
            }, true);
            On("customer/SendModifyPasswordSms", c => SendSms("password", c.User.Phone));
            On("customer/ModifyPassword", c =>
            {
                // The second caller (ModifyPasswordWindow) sends the current password in Sms.
                if (c.User.PasswordHash != Hash(c.Str("Sms"))) { CheckSms("password", c.User.Phone, c.Str("Sms")); }
                c.User.PasswordHash = Hash(c.Str("Password"));
                smsCodes.Remove("password:" + c.User.Phone);
                return true;
            });
            On("customer/SendModifyEmailSms", c => SendSms("email", c.User.Phone));
            On("customer/ModifyEmail", c =>
            {
                CheckSms("email", c.User.Phone, c.Str("Sms"));
                c.User.Email = c.Str("Email");
                return true;
            });
            On("customer/GetUnAuditInfo", c => c.User.UnAuditReason ?? string.Empty);
            On("photographer/GetPhotographerInfo", c => CustomerInfoOf(c.User));
            On("studio/GetStudioInfo", c => CustomerInfoOf(c.User));
            On("photographer/UpdatePhotographer", c => { UpdateProfile(c); return true; });
            On("studio/UpdateStudio", c => { UpdateProfile(c); return true; });
            On("photographer/SendModifySms", c => SendSms("modify", c.User.Phone));
            On("studio/SendModifySms", c => SendSms("modify", c.User.Phone));
        }
    }
}
