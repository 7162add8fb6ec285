/*
 * Registers the view model types with MVVM Light's SimpleIoc container and exposes each one as a
 * property for bindings to resolve. The constructor points CommonServiceLocator at
 * SimpleIoc.Default and runs register; each property then asks ServiceLocator for its type.
 * SimpleIoc hands out one shared instance per type, so repeated reads of a property return the
 * same object until Cleanup resets the container and registers the same list again through the
 * same register method.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace Vallevik.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// <para>
    /// See http://www.mvvmlight.net
    /// </para>
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// The provider is set before registering so that ServiceLocator.Current reaches
        /// SimpleIoc.Default from the first property read.
        /// </summary>
        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            register();
        }

        private static void register()
        {
            // Register without arguments defers creation: each view model is built on the first
            // GetInstance for its type, not here.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<LoginViewModel>();
            SimpleIoc.Default.Register<RegisterViewModel>();
            SimpleIoc.Default.Register<UserCenterViewModel>();
            SimpleIoc.Default.Register<OrderManagerViewModel>();
            SimpleIoc.Default.Register<RechargeViewModel>();
            SimpleIoc.Default.Register<ForgetPwdViewModel>();
            SimpleIoc.Default.Register<ExportTableViewModel>();
            SimpleIoc.Default.Register<CreateOrderViewModel>();
            SimpleIoc.Default.Register<DepositViewModel>();
            SimpleIoc.Default.Register<TransmissionViewModel>();
            SimpleIoc.Default.Register<UpdatePwdViewModel>();
            SimpleIoc.Default.Register<SelectRequireImageViewModel>();
            SimpleIoc.Default.Register<PreviewViewModel>();
            SimpleIoc.Default.Register<PostRepairViewModel>();
            SimpleIoc.Default.Register<StudioInfoViewModel>();
            SimpleIoc.Default.Register<OtherImgPreviewViewModel>();
            SimpleIoc.Default.Register<MainPageViewModel>();
            SimpleIoc.Default.Register<AuthenticationViewModel>();
            SimpleIoc.Default.Register<FavouriteViewModel>();
            SimpleIoc.Default.Register<NewOrderDetailViewModel>();

            // Types from the UserPages namespace go into the same default container as the rest.
            SimpleIoc.Default.Register<UserPages.StudioProductViewModel>();
            SimpleIoc.Default.Register<UserPages.StudioProductUpdateWindowViewModel>();
            SimpleIoc.Default.Register<UserPages.UserFundsPageViewModel>();
            SimpleIoc.Default.Register<UserPages.UserInfoViewModel>();
            SimpleIoc.Default.Register<UserPages.SystemSettingPageViewModel>();
            SimpleIoc.Default.Register<FileListViewModel>();
        }
        /// <summary>
        /// Every property resolves without a key, which yields the single shared instance of its
        /// type, so all readers see the same object and its state.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }
        /// <summary>
        /// Property names do not all follow the type names: Main, Login, Register, Transmission,
        /// Preview and Favourite have no VM suffix and UserInfoVm uses a lowercase m, so bindings
        /// must use the names as they stand.
        /// </summary>
        public LoginViewModel Login
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LoginViewModel>();
            }
        }
        public RegisterViewModel Register
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RegisterViewModel>();
            }
        }
        /// <summary>
        /// The first read runs the UserCenterViewModel constructor, which reads the logged-in
        /// customer's user type, so it must not happen before that is known.
        /// </summary>
        public UserCenterViewModel UserCenterVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserCenterViewModel>();
            }
        }
        public OrderManagerViewModel OrderVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<OrderManagerViewModel>();
            }
        }
        public RechargeViewModel RechargeVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RechargeViewModel>();
            }
        }
        public ForgetPwdViewModel ForgetPwdVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ForgetPwdViewModel>();
            }
        }
        public ExportTableViewModel ExportTableVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ExportTableViewModel>();
            }
        }
        public CreateOrderViewModel CreateOrderVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CreateOrderViewModel>();
            }
        }
        public DepositViewModel DepositVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DepositViewModel>();
            }
        }
        /// <summary>
        /// The first read runs the TransmissionViewModel constructor, which attaches to
        /// StorageManager's job collections; later reads reuse that instance.
        /// </summary>
        public TransmissionViewModel Transmission
        {
            get
            {
                return ServiceLocator.Current.GetInstance<TransmissionViewModel>();
            }
        }

        public UpdatePwdViewModel UpdatePwdVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UpdatePwdViewModel>();
            }
        }

        /// <summary>
        /// Being shared, this view model keeps its SourceList between dialog openings, which is why
        /// its Init clears the list first.
        /// </summary>
        public SelectRequireImageViewModel SelectRequireImageVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SelectRequireImageViewModel>();
            }
        }
        public PreviewViewModel Preview
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PreviewViewModel>();
            }
        }
        public PostRepairViewModel PostRepairVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PostRepairViewModel>();
            }
        }

        public StudioInfoViewModel StudioVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<StudioInfoViewModel>();
            }
        }

        public OtherImgPreviewViewModel OtherImgPreview
        {
            get
            {
                return ServiceLocator.Current.GetInstance<OtherImgPreviewViewModel>();
            }
        }
        public MainPageViewModel MainPageVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainPageViewModel>();
            }
        }

        public AuthenticationViewModel AuthenticationVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AuthenticationViewModel>();
            }
        }
        public FavouriteViewModel Favourite
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FavouriteViewModel>();
            }
        }

        public NewOrderDetailViewModel NewOrderDetailVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<NewOrderDetailViewModel>();
            }
        }
        public UserPages.StudioProductViewModel StudioProductVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserPages.StudioProductViewModel>();
            }
        }
        public UserPages.StudioProductUpdateWindowViewModel StudioProductUpdateWindowVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserPages.StudioProductUpdateWindowViewModel>();
            }
        }
        public UserPages.UserFundsPageViewModel UserFundsPageVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserPages.UserFundsPageViewModel>();
            }
        }
        public UserPages.UserInfoViewModel UserInfoVm
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserPages.UserInfoViewModel>();
            }
        }

        public UserPages.SystemSettingPageViewModel SystemSettingPageVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserPages.SystemSettingPageViewModel>();
            }
        }
        public FileListViewModel FileListVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FileListViewModel>();
            }
        }
        public void Reset()
        {
        }

        public static void Cleanup()
        {
            // Reset drops all registrations and cached instances, so the next read of any property
            // builds a new view model with fresh state; register runs again because otherwise no
            // type could be resolved.
            SimpleIoc.Default.Reset();
            register();
        }
    }
}
