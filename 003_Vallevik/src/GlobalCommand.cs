using GalaSoft.MvvmLight.Messaging;
using Vallevik.Model;
using Vallevik.Services;
using Vallevik.View;

namespace Vallevik
{
    /// <summary>
    /// Actions that several screens start.
    /// </summary>
    public static class GlobalCommand
    {
        /// <summary>
        /// Reloads the signed-in user's balance into CustomerInfo; safe on any thread.
        /// </summary>
        public static void RefreshBalance()
        {
            var customer = GlobalContext.Current.Customer;
            var customerInfo = GlobalContext.Current.CustomerInfo;
            if (customer == null || customerInfo == null)
            {
                return;
            }
            var response = customer.UserType == Enums.UserType.影楼
                ? PhotoGrapherService.GetPhotoGrapherInfo(GlobalContext.Current.BasicParam)
                : PhotoStudioService.GetPhotoStudioInfo(GlobalContext.Current.BasicParam);
            if (response.Success)
            {
                customerInfo.Balance = response.Result.Balance;
            }
        }

        /// <summary>
        /// The favourite studios; signed out, the login comes first.
        /// </summary>
        public static void OpenFavouriteWindow()
        {
            if (GlobalContext.Current.Customer == null)
            {
                Messenger.Default.Send(string.Empty, "openlogin");
                return;
            }
            new FavouriteWindow().ShowDialog();
        }
    }
}
