using System.Diagnostics;
using System.Reflection;
using System.Windows;
using Vallevik.ViewModel;

namespace Vallevik
{
    public partial class GlobalContext
    {
        /// <summary>
        /// The one ViewModelLocator, App.xaml's resource "Locator".
        /// </summary>
        public ViewModelLocator VM => (ViewModelLocator)Application.Current.Resources["Locator"];

        /// <summary>
        /// Signs out: the client starts again, signed out.
        /// </summary>
        public static void Restart()
        {
            Logger.ClickCollect.Post();
            Process.Start(Assembly.GetEntryAssembly().Location);
            Application.Current.Shutdown();
        }
    }
}
