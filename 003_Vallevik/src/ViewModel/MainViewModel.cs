/*
 * Holds the main window's navigation: a menu list whose selected entry sets PageUrl, plus logout,
 * QQ and recharge commands. The menu entries are built in the constructor but added to MenuList
 * later. Load adds the order and user-center pages for an existing UserType.工作室 customer.
 * LoginViewModel calls WhenUserLogin for UserType.影楼 customers. With no customer, only the home
 * page is added. Selecting a menu calls Navigate, which sends "refreshPage" instead of navigating
 * when that URL is already shown.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Vallevik.Helper;
using Vallevik.Model;
using static Vallevik.Model.Enums;
using Vallevik.CalbeFen;
using Vallevik.View;
using Vallevik.Model.Api_Entites;
using Vallevik.Services;
using Vallevik.Storage;
using System.Windows.Media;
namespace Vallevik.ViewModel
{
	public class MainViewModel : BaseViewModel
	{
		#region constructor

		public MainViewModel()
		{
			Page_OrderManager = new MenuModel
			{
				Name = "订单管理",
				DefaultIconUrl = "pack://application:,,,/Vallevik.Resources;component/Resources/nav_order_norx2.png",
				SelectIconUrl = "pack://application:,,,/Vallevik.Resources;component/Resources/nav_order_psx2.png",
				PageUrl = "pack://application:,,,/Vallevik.Core;component/View/OrderManager.xaml"

			};
			Page_UserCenter = new MenuModel
			{
				Name = "用户中心",
				DefaultIconUrl = "pack://application:,,,/Vallevik.Resources;component/Resources/nav_user_norx2.png",
				SelectIconUrl = "pack://application:,,,/Vallevik.Resources;component/Resources/nav_user_psx2.png",
				PageUrl = "pack://application:,,,/Vallevik.Core;component/View/UserCenter.xaml"
			};
			Page_Home = new MenuModel
			{
				Name = "平台首页",
				DefaultIconUrl = "pack://application:,,,/Vallevik.Resources;component/Resources/nav_home_norx2.png",
				SelectIconUrl = "pack://application:,,,/Vallevik.Resources;component/Resources/nav_home_psx2.png",
				PageUrl = "pack://application:,,,/Vallevik.Core;component/View/MainPage.xaml"
			};
			// Stays empty until Load, WhenUserLogin or showLoginAndHomePage adds entries.
			MenuList = new System.Collections.ObjectModel.ObservableCollection<MenuModel>();
			LogoutCommand = new RelayCommand(Logout, false);
			OpenQQCommand = new RelayCommand(OpenQQ, false);
			RechargeCommand = new RelayCommand(() =>
			{
				// OperationType is set before the message so the page opened under
				// "openRechargePage" finds it already chosen.
				GlobalContext.Current.VM.RechargeVM.OperationType = Model.Enums.BlanceOperationType.充值;
				Messenger.Default.Send(string.Empty, "openRechargePage");
			}, false);
		}


		#endregion

		#region menu

		private MenuModel Page_OrderManager { get; set; }
		private MenuModel Page_UserCenter { get; set; }
		private MenuModel Page_Home { get; set; }
		private MenuModel Page_WorkPlan { get; set; }
		#endregion

		protected override void Load()
		{
			base.Load();
			// A UserType.工作室 customer already in GlobalContext gets the menus here; UserType.影楼
			// customers get them from LoginViewModel, and a null customer gets only the home page.
			if (GlobalContext.Current.Customer != null && GlobalContext.Current.Customer.UserType == Model.Enums.UserType.工作室)
			{
				WhenUserLogin();
				return;
			}
			if (GlobalContext.Current.Customer == null)
			{
				this.showLoginAndHomePage();
			}
		}

		#region property and command
		public ICommand LogoutCommand { get; set; }
		public ICommand OpenQQCommand { get; set; }
		public ICommand RechargeCommand { get; set; }

		public IList<MenuModel> MenuList { get; set; }
		private MenuModel selectedMenu;

		public MenuModel SelectedMenu
		{
			get { return selectedMenu; }
			set
			{
				selectedMenu = value;
				RaisePropertyChanged("SelectedMenu");
				// The value must not be null, since its PageUrl and Parameter are read right away;
				// Navigate does not use param.
				Navigate(selectedMenu.PageUrl, selectedMenu.Parameter);
			}
		}

		private StudioStatusEnum selectedWorkStatus;

		public StudioStatusEnum SelectedWorkStatus
		{
			get { return selectedWorkStatus; }
			set { selectedWorkStatus = value; RaisePropertyChanged("SelectedWorkStatus"); }
		}
		private Uri pageUrl;
		public Uri PageUrl
		{
			get
			{
				return pageUrl;
			}
			set
			{
				pageUrl = value;
				RaisePropertyChanged("PageUrl");
			}
		}

		#endregion
		public void Navigate(string url, string param)
		{
			// Compared against OriginalString: selecting the page already shown sends its url
			// under "refreshPage" and leaves PageUrl unchanged.
			if (PageUrl != null && PageUrl.OriginalString.Equals(url))
			{
				Messenger.Default.Send(url, "refreshPage");
				return;
			}
			PageUrl = new Uri(url, UriKind.RelativeOrAbsolute);
		}
		void Logout()
		{
			// Only a dialog result of true restarts; false or null leaves the session as it is.
			if (TJMessageBox.ShowConfirm(null, "提示", "您确定要注销吗?", "") == true)
			{
				GlobalContext.Restart();
			}
		}
		public void OpenQQ()
		{
			// The QQ value is escaped for the query string and a null value becomes empty before
			// Process.Start opens the address.
			System.Diagnostics.Process.Start("http://wpa.qq.com/msgrd?v=3&uin=" + Uri.EscapeDataString(GlobalContext.Current.ServiceInfo.QQ ?? string.Empty) + "&site=qq&menu=yes");
		}

		SolidColorBrush Color_Unwanted = new System.Windows.Media.SolidColorBrush(Color.FromRgb(106, 234, 45));
		SolidColorBrush Color_Busy = new System.Windows.Media.SolidColorBrush(Color.FromRgb(255, 135, 29));
		public void WhenUserLogin()
		{
			// Menu changes are sent to the dispatcher because LoginViewModel calls this from its
			// worker thread; StorageManager.Initialize runs at once on the caller's thread,
			// possibly before the menu appears.
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				MenuList.Add(Page_OrderManager);
				MenuList.Add(Page_UserCenter);
				// Selecting the first entry makes SelectedMenu navigate to the order manager page.
				SelectedMenu = MenuList[0];
				MainWindow.Current.Activate();
			}));
			StorageManager.Current.Initialize();
		}


		private void showLoginAndHomePage()
		{
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				// Only the home page is added, and selecting it navigates there.
				MenuList.Add(Page_Home);
				SelectedMenu = MenuList[0];
			}));
		}
	}
}
