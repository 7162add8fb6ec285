/*
 * Selects which page the user center frame shows. PageIndex maps 0 to 4 onto fixed pack URIs of
 * XAML pages, PageUrl carries the chosen URI to the view, and ChangePageCommand sets the index
 * from its command parameter. The starting page depends on the logged-in user type, and
 * RefreshPage reloads the customer info from the service matching that type, then reruns the funds
 * page's load command.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using static Vallevik.Model.Enums;
using Vallevik.View;

using Vallevik.Services;

namespace Vallevik.ViewModel
{
    public class UserCenterViewModel : BaseViewModel
    {
        #region 构造、属性

        private int pageIndex;
        private string pageUrl;
        public int PageIndex
        {
            get { return pageIndex; }
            set
            {
                pageIndex = value;
                RaisePropertyChanged("PageIndex");
                
                // An index outside 0 to 4, such as 7, still becomes PageIndex and is reported, but
                // PageUrl keeps the previous page.
                switch (pageIndex)
                {
                    case 0:
                        PageUrl = "pack://application:,,,/Vallevik.Core;component/View/UserPages/StudioProductPage.xaml";
                        break;
                    case 1:
                        PageUrl = "pack://application:,,,/Vallevik.Core;component/View/UserPages/UserFundsPage.xaml";
                        break;
                    case 2:
                        PageUrl = "pack://application:,,,/Vallevik.Core;component/View/UserPages/UserInfoPage.xaml";
                        break;
                    case 3:
                        PageUrl = "pack://application:,,,/Vallevik.Core;component/View/UserPages/SystemSettingPage.xaml";
                        break;
                    case 4:
                        PageUrl = "pack://application:,,,/Vallevik.Core;component/View/UserPages/AboutPage.xaml";
                        break;
                    default:
                        break;
                }
            }
        }
        
        public ICommand ChangePageCommand { get; set; }

        public string PageUrl
        {
            get { return pageUrl; }
            set
            {
                pageUrl = value;
                RaisePropertyChanged("PageUrl");
            }
        }
        public UserCenterViewModel()
        {
            ChangePageCommand = new RelayCommand<int>(changePageIndex);
            // Users of type 工作室 open on index 0, the studio product page; every other type opens
            // on index 1, the funds page. Because CustomerInfo is read here, the instance must be
            // created after it is set.
            if (GlobalContext.Current.CustomerInfo.UserType == UserType.工作室)
            {
                PageIndex = 0;
            }
            else
            {
                PageIndex = 1;
            }
        }
        #endregion

        /// <summary>
        /// After a money change (the deposit refund): the profile and the funds page load again.
        /// </summary>
        public void RefreshPage(int pageIndex)
        {
            // 影楼 users are reloaded through PhotoGrapherService, all other types through
            // PhotoStudioService.
            var response = GlobalContext.Current.CustomerInfo.UserType == UserType.影楼
                ? PhotoGrapherService.GetPhotoGrapherInfo(GlobalContext.Current.BasicParam)
                : PhotoStudioService.GetPhotoStudioInfo(GlobalContext.Current.BasicParam);
            // On failure the old CustomerInfo is kept, but the funds page below still reloads.
            if (response.Success)
            {
                GlobalContext.Current.CustomerInfo = response.Result;
            }
            GlobalContext.Current.VM.UserFundsPageVM.LoadCommand.Execute(null);
        }

        private void changePageIndex(int page)
        {
            PageIndex = page;
        }

        protected override void Load()
        {
        }
    }
}
