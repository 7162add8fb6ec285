/*
 * List of favourite studios, owned by the main window and loaded through its view model when
 * shown.
 */
using System.Windows;
using Vallevik.ViewModel;

namespace Vallevik.View
{
    /// <summary>
    /// The 影楼's favourite studios, each removable.
    /// </summary>
    public partial class FavouriteWindow : BaseWindow
    {
        public static FavouriteWindow Current;

        public FavouriteWindow()
        {
            Current = this;
            InitializeComponent();
            // The main window is set as owner, so this window stays over it and closes with it.
            Owner = MainWindow.Current;
            Loaded += (s, e) => ((FavouriteViewModel)DataContext).LoadCommand.Execute(null);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
