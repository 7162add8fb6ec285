/*
 * Chooses the image source for a multi-binding: the local path in the first value if that file
 * exists, otherwise the URL in the second. Names that look like raw camera files are swapped for a
 * packaged placeholder icon.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace Vallevik.Converter
{
    public class ImagePathConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            String privateUrl = values[0] != null ? values[0].ToString() : string.Empty;
            String url = values[1] != null ? values[1].ToString() : string.Empty;
            string imgPath = string.Empty;

            // Needs at least two values, and null values count as empty. If the local file is
            // missing and a URL is given, the URL is used; with neither, the result is an empty
            // string.
            if (!String.IsNullOrEmpty(privateUrl) && File.Exists(privateUrl))
            {
                imgPath = privateUrl;
            }
            else if (!String.IsNullOrEmpty(url))
            {
                imgPath = url;
            }

            if (string.IsNullOrEmpty(imgPath))
            {
                return string.Empty;
            }

            // The extension test is a case-sensitive substring match, so ".JPEG" or ".Png" fail
            // it. Only paths that also contain "RAW" or "NEF" are then replaced, and any other
            // path, such as "a.tif", is returned as it is.
            if (!imgPath.Contains(".jpg") && !imgPath.Contains(".jpeg") && !imgPath.Contains(".png") && !imgPath.Contains(".JPG") && !imgPath.Contains(".PNG"))
            {

                if (imgPath.Contains("RAW") || imgPath.Contains("NEF"))
                {
                    imgPath = "pack://application:,,,/Vallevik.Resources;component/Resources/otherfile.png";
                }

            }


            return imgPath;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
