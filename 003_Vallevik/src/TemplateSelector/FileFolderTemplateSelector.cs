/*
 * Gives FileTask items the file template and any other item, null included, the folder template.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vallevik.TemplateSelector
{
    public class FileFolderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FileTemplate { get; set; }
        public DataTemplate FolderTemplate { get; set; }
        
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Model.FileModel.FileTask)
            {
                return FileTemplate;
            }
            else
            {
                return FolderTemplate;
            }
        }
    }
}
