using System;
using System.Windows.Data;
using System.Windows;

namespace Vallevik.Converter
{
    public class TryOrderButtonVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var UserType = System.Convert.ToInt32(values[0]);
            var HasOldEquipment = System.Convert.ToBoolean(values[1]);
            var param = System.Convert.ToInt32(parameter);
            if (HasOldEquipment)
            {
                return UserType == 1 ? GetResult(param) : GetResult(param == 1 ? 0 : 1);
            }
            else
            {
                return UserType == 1 || UserType == 2 ? GetResult(param) : GetResult(param == 1 ? 0 : 1);
            }
        }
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
