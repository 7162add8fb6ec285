/*
 * Shows one button of a pair, based on the user type and on whether old equipment is present; the
 * parameter tells which button of the pair this binding is for.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Vallevik.Converter
{
    public class TryOrderButtonVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var userType = System.Convert.ToInt32(values[0]);
            var hasOldEquipment = System.Convert.ToBoolean(values[1]);
            var param = System.Convert.ToInt32(parameter);
            if (hasOldEquipment)
            {
                // Matching users see the parameter-1 button, and for the rest the parameter is
                // flipped. For example, user type 2 with old equipment gets Collapsed for
                // parameter 1 and Visible for parameter 0.
                return userType == 1 ? GetResult(param) : GetResult(param == 1 ? 0 : 1);
            }
            else
            {
                // Without old equipment, user types 1 and 2 both count as matching.
                return userType == 1 || userType == 2 ? GetResult(param) : GetResult(param == 1 ? 0 : 1);
            }
        }
        /// <summary>
        /// Any parameter other than 1 counts as 0 here, and flipping maps it to 1.
        /// </summary>
        private Visibility GetResult(int param)
        {
            if (param == 1)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
