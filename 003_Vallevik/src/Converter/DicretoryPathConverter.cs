/*
 * Turns a bound FolderTask into the directory path text produced by
 * DicretoryPathHelper.GetDirectoryPath, for one-way display only.
 */
using Vallevik.Helper;
using System;
using System.Windows.Data;
using Vallevik.Model.FileModel;

namespace Vallevik.Converter
{
    public class DicretoryPathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a FolderTask is passed on as null.
            return DicretoryPathHelper.GetDirectoryPath(value as FolderTask, null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
