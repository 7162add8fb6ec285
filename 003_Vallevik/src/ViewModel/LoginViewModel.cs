/*
 * Runs the sign-in screen. Load fills the welcome text, slogan and last user name from
 * GlobalContext. When a saved password exists, Load also puts it back into the attached
 * PasswordBox and may start one automatic login. Login checks the fields, then on a worker thread
 * calls the sign-in, profile and file-service endpoints in turn, storing each result in
 * GlobalContext before the next call. It then writes the user name, password choice and auto-login
 * choice back to SystemConfig. Success is broadcast under the Messenger token "login-success"; the
 * forgot-password command only sends "openForgetPwdPage".
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Interactivity;
using Vallevik.Helper;
using Vallevik.Model;
using Vallevik.Services;
using Vallevik.Storage;
using Vallevik.View;
using System.Windows.Controls;
using System.Windows;

namespace Vallevik.ViewModel
{
	public class LoginViewModel : BaseViewModel
	{
		/// <summary>
		/// Must be assigned before Load restores a saved password and before any Login, since both
		/// read or write its Password directly.
		/// </summary>
		public PasswordBox PasswordBox { get; set; }
		#region constructor

		public LoginViewModel()
		{
			IsLoggingIn = false;
			LoginCommand = new RelayCommand(Login, false);
			// The command only broadcasts an empty string under the token; whatever registered for
			// "openForgetPwdPage" opens the page.
			ForgetPwdCommand = new RelayCommand(() => { Messenger.Default.Send(string.Empty, "openForgetPwdPage"); }, false);
		}

		#endregion
		#region Property

		private string userName;
		public string UserName
		{
			get
			{
				return userName;
			}
			set
			{
				// Equal values are skipped, so a binding writing back the same name raises no
				// extra PropertyChanged.
				if (userName != value)
				{
					userName = value;
					RaisePropertyChanged("UserName");
				}
			}
		}

		private bool isRememberPwd;
		private bool isAutoLogin;
		private bool isLoggingIn;

		public bool IsLoggingIn
		{
			get { return isLoggingIn; }
			set { if (isLoggingIn != value) { isLoggingIn = value; RaisePropertyChanged("IsLoggingIn"); } }
		}

		

		private string message;
		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
				RaisePropertyChanged("Message");
			}
		}
		public bool IsRememberPwd
		{
			get
			{
				return isRememberPwd;
			}
			set
			{
				isRememberPwd = value;
				RaisePropertyChanged("IsRememberPwd");
			}
		}

		public bool IsAutoLogin
		{
			get
			{
				return isAutoLogin;
			}
			set
			{
				isAutoLogin = value;
				RaisePropertyChanged("IsAutoLogin");
			}
		}

		private string welcome;
		public string Welcome
		{
			get
			{
				return welcome;
			}
			set
			{
				welcome = value;
				RaisePropertyChanged("Welcome");
			}
		}

		private string slogan;
		public string Slogan
		{
			get
			{
				return slogan;
			}
			set
			{
				slogan = value;
				RaisePropertyChanged("Slogan");
			}
		}

		#endregion

		public ICommand LoginCommand { get; set; }
		public ICommand ForgetPwdCommand { get; set; }

		protected override void Load()
		{
			this.Message = string.Empty;
			this.Welcome = GlobalContext.Current.ServiceInfo.Welcome;
			this.Slogan = GlobalContext.Current.ServiceInfo.Slogan;
			this.UserName = GlobalContext.Current.SystemConfig.DefaultUserName;
			// A stored password means the user chose to remember it, so it turns on IsRememberPwd,
			// and it is the only path by which auto-login can start.
			if (!string.IsNullOrEmpty(GlobalContext.Current.SystemConfig.Password))
			{
				this.IsRememberPwd = true;
				// SystemConfig holds the value made by StringHelper.Encrypt in Login, so it is
				// decrypted before going into the box.
				this.PasswordBox.Password = StringHelper.Decrypt(GlobalContext.Current.SystemConfig.Password);
				this.IsAutoLogin = GlobalContext.Current.SystemConfig.AutoLogin;
				// Only the first login window of a run signs in by itself, so a sign-out stays signed out.
				if (this.IsAutoLogin && !autoLoginTried)
				{
					autoLoginTried = true;
					Login();
				}
			}
		}

		/// <summary>
		/// The field is static, so the flag is shared by every instance for the whole process and
		/// is set only in Load.
		/// </summary>
		private static bool autoLoginTried;
		/// <summary>
		/// Runs the login chain on a worker thread: sign in, then profile, then Qiniu info, then
		/// save settings. The first failure shows its error, clears IsLoggingIn and stops, so later
		/// steps never run with partial state.
		/// </summary>
		void Login()
		{
			// The password is read here on the calling thread because PasswordBox is a UI element
			// and the worker task below must not touch it.
			var pwd = PasswordBox.Password;
			// A blank name or password stops before the task starts, so IsLoggingIn stays false.
			if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(pwd))
			{
				Message = "请输入完整的登录信息";
				return;
			}
			Message = string.Empty;
			// Each failure branch below resets this flag; the success path leaves it true.
			IsLoggingIn = true;
			Task.Factory.StartNew(() =>
			{
				Thread.Sleep(1000);
				var loginResponse = LoginService.Login(UserName, pwd, GlobalContext.Current.BasicParam);
				if (!loginResponse.Success)
				{
					Message = loginResponse.Error.Message;
					IsLoggingIn = false;
					return;
				}
				// Per-user settings for UserName are loaded only after the server has accepted the
				// credentials.
				GlobalContext.Current.UserConfig = ConfigModel.Load(UserName);
				GlobalContext.Current.Customer = loginResponse.Result.Customer;
				// Later requests take BasicParam, so the token must be stored here before the
				// profile and file-service calls; it is sent in the form "Bearer <token>".
				GlobalContext.Current.BasicParam.UserToken = string.Format("Bearer {0}", loginResponse.Result.Token);
				ApiResponse<CustomerInfo> response = null;
				// UserType.影楼 accounts use PhotoGrapherService and every other type uses
				// PhotoStudioService; both return ApiResponse<CustomerInfo>.
				if (GlobalContext.Current.Customer.UserType == Model.Enums.UserType.影楼)
				{
					response = Services.PhotoGrapherService.GetPhotoGrapherInfo(GlobalContext.Current.BasicParam);
				}
				else
				{
					response = Services.PhotoStudioService.GetPhotoStudioInfo(GlobalContext.Current.BasicParam);
				}
				if (!response.Success)
				{
					Message = response.Error.Message;
					IsLoggingIn = false;
					return;
				}
				GlobalContext.Current.CustomerInfo = response.Result;
				var QiniuResponse = FileService.GetQiniuInfo(GlobalContext.Current.BasicParam);
				if (!QiniuResponse.Success)
				{
					Message = QiniuResponse.Error.Message;
					IsLoggingIn = false;
					return;
				}
				GlobalContext.Current.QiniuInfo = QiniuResponse.Result;
				GlobalCommand.RefreshBalance();
				GlobalContext.Current.SystemConfig.DefaultUserName = UserName;
				// With IsRememberPwd off, the stored password is set to null, which also keeps
				// Load from restoring it or auto-logging in next time.
				if (IsRememberPwd)
				{
					var cypherPwd = StringHelper.Encrypt(pwd);
					GlobalContext.Current.SystemConfig.Password = cypherPwd;
				}
				else
				{
					GlobalContext.Current.SystemConfig.Password = null;
				}
				GlobalContext.Current.SystemConfig.AutoLogin = IsAutoLogin;
				try
				{
					// A failing save is swallowed, so the login still completes.
					GlobalContext.Current.SystemConfig.Save();
				}
				catch
				{
				}
				// UserType.影楼 users get their menu built here; MainViewModel.Load builds it itself
				// for UserType.工作室 customers.
				if (GlobalContext.Current.Customer.UserType == Model.Enums.UserType.影楼)
				{
					GlobalContext.Current.VM.Main.WhenUserLogin();
				}
				// Sent last, once GlobalContext holds the token, customer, profile and
				// file-service info.
				Messenger.Default.Send(string.Empty, "login-success");
			});

		}

	}
}
