/*
 * Drives a registration screen. The constructor wires three commands and the properties they bind
 * to. Sending an SMS code checks Phone and calls RegisterService; on success it sets IsSendSms and
 * NextStepEnabled and broadcasts "reg-sms-ok". At step 2, NextStepCommand needs that earlier send
 * and reads both password boxes straight from Register.Current. It then verifies the code,
 * registers, and fills GlobalContext.Current with the customer, token and lookup data before
 * broadcasting "login-success". Load resets everything to step 2 with empty input, and setting
 * UserType or StepIndex also recomputes UserTypeName and StepText.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows.Input;
using Vallevik.Model;
using static Vallevik.Model.Enums;
using Vallevik.Services;
using Vallevik.View;

namespace Vallevik.ViewModel
{
    public class RegisterViewModel : BaseViewModel
    {
        public RegisterViewModel()
        {
            // The initial type follows GlobalContext.ClientType: 1 gives UserType.影楼 and any other
            // value gives UserType.工作室. It is set before StepIndex because the StepIndex setter
            // formats UserType into StepText.
            UserType = GlobalContext.ClientType == 1 ? Model.Enums.UserType.影楼 : Model.Enums.UserType.工作室;
            StepIndex = 2;

            // The command parameter goes through Convert.ToInt32 and is cast to UserType, so it
            // must be an integer or a numeric string. Each brush shows its selected image only
            // when its type matches. StepText is not refreshed here, because it is recomputed only
            // when StepIndex is set.
            ChooseUserTypeCommand = new RelayCommand<object>(t => {
                UserType = (UserType)Convert.ToInt32(t);
                TypeBrush1 = UserType == Model.Enums.UserType.影楼 ? typeImage1_selected : typeImage1;
                TypeBrush2 = UserType == Model.Enums.UserType.工作室 ? typeImage2_selected : typeImage2;
            });

            SendSmsCodeCommand = new RelayCommand(() =>
            {
                // Earlier errors are cleared first so that a new attempt shows only its own
                // outcome.
                SmsSendErrorMessage = null;
                VerificationCodeError = false;
                RegisterErrorMessage = "";
                // An empty phone returns silently and sets no message.
                if (string.IsNullOrEmpty(Phone)) return;
                long test;
                // Accepts any text that long.TryParse accepts, up to 11 characters. For example,
                // "13800138000" passes, "138-0013" fails parsing, and "123456789012" fails on its
                // length of 12.
                if (!long.TryParse(Phone,out test) || Phone.Length > 11)
                {
                    SmsSendErrorMessage = "请输入合法的手机号";
                    return;
                }
                var request = RegisterService.SendSmsCode(UserType, Phone, GlobalContext.Current.BasicParam);
                // A call that succeeds but returns a false Result also counts as a failure.
                if (request.Success&&request.Result!=false)
                {
                    // NextStepCommand requires IsSendSms at step 2, so registration cannot go
                    // ahead until a send has succeeded.
                    IsSendSms = true;
                    Messenger.Default.Send<string>(string.Empty, "reg-sms-ok");
                    NextStepEnabled = true;
                }
                else
                {
                    // Uses the server's message when there is one and falls back to a fixed text
                    // otherwise.
                    if (request.Error != null && !string.IsNullOrEmpty(request.Error.Message))
                    {
                        SmsSendErrorMessage = request.Error.Message;
                    }
                    else
                    {
                        SmsSendErrorMessage = "发送失败";
                    }
                }
            }, false);

            NextStepCommand = new RelayCommand(() => {
                // Step 1 only advances the step, step 2 does the registration work, and any other
                // step does nothing.
                if (StepIndex == 1)
                {
                    StepIndex++;
                }
                else if (StepIndex == 2)
                {
                    VerificationCodeError = false;
                    RegisterErrorMessage = "";
                    // The passwords are read from the view's password controls through
                    // Register.Current, not from bound properties.
                    string password = Register.Current.reg_password.Password;
                    string confirmpwd = Register.Current.reg_confirmpwd.Password;
                    // Missing fields, no earlier successful send, or passwords that differ all
                    // return without setting any message.
                    if (string.IsNullOrEmpty(Phone) || string.IsNullOrEmpty(SmsCode) || !IsSendSms || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(confirmpwd) || password != confirmpwd)
                        return;
                    // The code is verified first. A failed call or a false Result sets
                    // VerificationCodeError and stops before registering.
                    var request = RegisterService.VerifyRegisterSms(Phone, SmsCode, GlobalContext.Current.BasicParam);
                    //验证短信结果
                    if ((!request.Success)||(request.Result == false))
                    {
                        VerificationCodeError = true;
                        return;
                    }
                    //注册用户
                    var response = RegisterService.Register(UserType, Phone, password, SmsCode, GlobalContext.Current.BasicParam);
                    // On failure only RegisterErrorMessage is set, and the global context is left
                    // as it was.
                    if (response.Success)
                    {
                        //加载配置
                        var data = response.Result;
                        // The per-user config is loaded by phone before the rest of the context is
                        // filled.
                        GlobalContext.Current.UserConfig = ConfigModel.Load(Phone);
                        GlobalContext.Current.Customer = data.Customer;
                        // The token is stored with a "Bearer " prefix, so later calls that pass
                        // BasicParam carry it in that form.
                        GlobalContext.Current.BasicParam.UserToken = "Bearer " + data.Token;
                        StepIndex = 3;

                        ApiResponse<CustomerInfo> r = null;
                        // Branches on the Customer.UserType returned by the server, not on the
                        // locally chosen UserType. If either info call fails, CustomerInfo is
                        // simply left unset.
                        if (GlobalContext.Current.Customer.UserType == UserType.影楼)
                        {
                            r = PhotoGrapherService.GetPhotoGrapherInfo(GlobalContext.Current.BasicParam);
                        }
                        else
                        {
                            r = PhotoStudioService.GetPhotoStudioInfo(GlobalContext.Current.BasicParam);
                        }
                        if (r.Success)
                        {
                            GlobalContext.Current.CustomerInfo = r.Result;
                        }

                        // Qiniu info is optional here; a failed call keeps whatever value was
                        // there before.
                        var qr = FileService.GetQiniuInfo(GlobalContext.Current.BasicParam);
                        if (qr.Success)
                        {
                            GlobalContext.Current.QiniuInfo = qr.Result;
                        }

                        //保存用户名
                        GlobalContext.Current.SystemConfig.DefaultUserName = Phone;
                        // Only the user name is remembered and the stored password is cleared.
                        // Exceptions from Save are swallowed, so a write failure does not block
                        // the login.
                        GlobalContext.Current.SystemConfig.Password = null;
                        try
                        {
                            GlobalContext.Current.SystemConfig.Save();
                        }
                        catch
                        { }
                        // Only UserType.影楼 users trigger Main.WhenUserLogin, and this happens
                        // before the shared message.
                        if (GlobalContext.Current.Customer.UserType == UserType.影楼)
                        {
                            //影楼用户进入下载界面
                            GlobalContext.Current.VM.Main.WhenUserLogin();
                        }
                        // Sent for both user types once the context is filled, so listeners can
                        // read the new customer, token and config.
                        Messenger.Default.Send<string>(string.Empty, "login-success");
                    }
                    else
                    {
                        RegisterErrorMessage = response.Error.Message;
                    }
                }
            });
        }

        protected override void Load()
        {
            // Resets to step 2 with empty input and no SMS sent; UserType keeps its earlier value.
            Phone = SmsCode = string.Empty;
            IsSendSms = false;
            StepIndex = 2;
            NextStepEnabled = false;
            // All four images are set to null, so both brushes below end up null as well.
            typeImage1 = null;
            typeImage1_selected = null;
            typeImage2 = null;
            typeImage2_selected = null;
            SmsSendErrorMessage = null;
            VerificationCodeError = false;
            RegisterErrorMessage = "";
            TypeBrush1 = typeImage1;
            TypeBrush2 = typeImage2;
        }

        #region commands
        public ICommand ChooseUserTypeCommand { get; set; }
        public ICommand SendSmsCodeCommand { get; set; }
        public ICommand NextStepCommand { get; set; }
        #endregion

        //类型图片及选中状态图片
        System.Windows.Media.Imaging.BitmapImage typeImage1;
        /// <summary>
        /// Plain and selected images, one pair per type; ChooseUserTypeCommand picks between the
        /// images of each pair.
        /// </summary>
        System.Windows.Media.Imaging.BitmapImage typeImage1_selected;
        System.Windows.Media.Imaging.BitmapImage typeImage2;
        System.Windows.Media.Imaging.BitmapImage typeImage2_selected;
        /// <summary>
        /// 选择类型图片
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage TypeBrush1
        {
            get
            {
                return typeBrush1;
            }

            set
            {
                typeBrush1 = value;
                RaisePropertyChanged("TypeBrush1");
            }
        }
       
        /// <summary>
        /// 选择类型图片
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage TypeBrush2
        {
            get
            {
                return typeBrush2;
            }

            set
            {
                typeBrush2 = value;
                RaisePropertyChanged("TypeBrush2");
            }
        }

        #region properties
        private bool nextStepEnabled;
        public bool NextStepEnabled
        {
            get { return nextStepEnabled; }
            // Only this class enables the next step. It does so after a successful SMS send, and
            // Load turns it off again.
            private set
            {
                nextStepEnabled = value;
                RaisePropertyChanged("NextStepEnabled");
            }
        }

        private int stepIndex;
        public int StepIndex
        {
            get { return stepIndex; }
            set
            {
                stepIndex = value;
                RaisePropertyChanged("StepIndex");
                // StepText follows the step: 1 gives a prompt, 2 embeds the current UserType name
                // through string.Format, and any other value gives empty text.
                switch (value)
                {
                    case 1:
                        StepText = "选择账号类型";
                        break;
                    case 2:
                        StepText = string.Format("已选择{0}账号类型", UserType);
                        break;
                    default:
                        StepText = string.Empty;
                        break;
                }
            }
        }

        private string stepText;
        public string StepText
        {
            get { return stepText; }
            private set
            {
                stepText = value;
                RaisePropertyChanged("StepText");
            }
        }

        private string smsSendErrorMessage;
        /// <summary>
        /// 发送短信错误信息
        /// </summary>
        public string SmsSendErrorMessage
        {
            get
            {
                return smsSendErrorMessage;
            }
            
            private set
            {
                smsSendErrorMessage = value;
                RaisePropertyChanged("SmsSendErrorMessage");
            }
        }
        
        private UserType userType;
        public UserType UserType
        {
            get { return userType; }
            set {
                userType = value;
                RaisePropertyChanged("UserType");
                // UserTypeName gives UserType.工作室 one label and every other value the other label.
                UserTypeName = userType == Model.Enums.UserType.工作室 ? "修图师" : "影楼";
            }
        }

        private string userTypeName;
        /// <summary>
        /// 用户类型名
        /// </summary>
        public string UserTypeName
        {
            get { return userTypeName; }
            set
            {
                userTypeName = value;
                RaisePropertyChanged("UserTypeName");
            }
        }

        private string phone;
        public string Phone
        {
            get { return phone; }
            set
            {
                phone = value;
                RaisePropertyChanged("Phone");
            }
        }

        private string smsCode;
        public string SmsCode
        {
            get { return smsCode; }
            set
            {
                smsCode = value;
                RaisePropertyChanged("SmsCode");
            }
        }

        private bool isSendSms;
        public bool IsSendSms
        {
            get { return isSendSms; }
            set
            {
                isSendSms = value;
                RaisePropertyChanged("IsSendSms");
            }
        }

        private string registerErrorMessage;
        /// <summary>
        /// 注册错误信息
        /// </summary>
        public string RegisterErrorMessage
        {
            get { return registerErrorMessage; }
            set {
                registerErrorMessage = value;
                RaisePropertyChanged("RegisterErrorMessage");
            }
        }

        public bool verificationCodeError = false;
        /// <summary>
        /// 短信验证码(或手机号)是否错误
        /// </summary>
        public bool VerificationCodeError
        {
            get { return verificationCodeError; }
            set
            {
                verificationCodeError = value;
                RaisePropertyChanged("VerificationCodeError");
            }
        }

        #endregion

        /// <summary>
        /// Backing fields for TypeBrush1 and TypeBrush2, which are changed only through those
        /// properties so that bindings are notified.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage typeBrush1;
        private System.Windows.Media.Imaging.BitmapImage typeBrush2;
    }
}
