using System.Windows;
using System.Windows.Controls;

namespace Vallevik.View.UserPages
{
    /// <summary>
    /// StudioProductPage.xaml 的交互逻辑
    /// </summary>
    public partial class StudioProductPage : Page
    {
        /// <summary>
        /// The 工作室's products, loaded each time the page shows.
        /// </summary>
        public StudioProductPage()
        {
            InitializeComponent();
            Loaded += (s, e) => GlobalContext.Current.VM.StudioProductVM.LoadCommand.Execute(null);
        }
    }
}
