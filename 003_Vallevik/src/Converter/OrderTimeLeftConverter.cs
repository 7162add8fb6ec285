/*
 * Formats a count of hours as hours, or as days and hours, and prefixes "超时" when the count is
 * negative.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Vallevik.Converter
{
    public class OrderTimeLeftConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }

            // A null value gives an empty string; a value that cannot be converted to an int
            // throws here.
            int left = System.Convert.ToInt32(value);

            string abnormal = "";

            if (left < 0)
            {
                abnormal = "超时";
            }
            left = Math.Abs(left);

            // Up to 24 stays in hours: 24 gives "24小时", 48 gives "2天", 50 gives "2天2小时" and -30
            // gives "超时1天6小时".
            if (left <= 24)
            {
                return String.Format("{0}{1}小时", abnormal, left);
            }

            if (left % 24 == 0)
            {
                return String.Format("{0}{1}天", abnormal, left / 24);
            }

            return String.Format("{0}{1}天{2}小时", abnormal, left / 24, left % 24);

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
