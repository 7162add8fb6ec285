using GalaSoft.MvvmLight.Messaging;
using Vallevik.View;

namespace Vallevik
{
    public static partial class GlobalCommand
    {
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
