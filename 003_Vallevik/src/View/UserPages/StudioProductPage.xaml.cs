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
        /// Holds only the empty product grid.
        /// </summary>
        public StudioProductPage()
        {
            InitializeComponent();
        }
    }
}
