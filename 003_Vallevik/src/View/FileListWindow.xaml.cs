/*
 * File browser for an order message. A click on an item opens it as a folder or in the preview,
 * depending on its type.
 */
using System.Windows;
using Vallevik.Model.FileModel;
using Vallevik.ViewModel;

namespace Vallevik.View
{
    /// <summary>
    /// The files of an order message, folder by folder; a photo opens the preview.
    /// </summary>
    public partial class FileListWindow : BaseWindow
    {
        public FileListWindow()
        {
            InitializeComponent();
            var vm = (FileListViewModel)DataContext;
            Loaded += (s, e) => vm.LoadCommand.Execute(null);
        }

        private void item_Click(object sender, RoutedEventArgs e)
        {
            var vm = (FileListViewModel)DataContext;
            // Each item's element carries its model in Tag. A FolderTask opens as a folder, and
            // anything else, null included, goes to the preview command.
            var item = ((FrameworkElement)sender).Tag;
            if (item is FolderTask)
            {
                vm.OpenFolderCommand.Execute(item);
            }
            else
            {
                vm.OpenPreviewCommand.Execute(item);
            }
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
