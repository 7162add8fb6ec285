/*
 * Hides a control on the final step of an order-creation flow; the final step index is 2 when old
 * equipment is present and 1 otherwise.
 */
using System;
using System.Windows.Data;
using System.Windows;
namespace Vallevik.Converter
{
    public class CreateOrderStepLastStepVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var stepIndex = System.Convert.ToInt32(values[0]);
            var hasOldEquipment = System.Convert.ToBoolean(values[1]);
            // For example, stepIndex 1 without old equipment gives Collapsed, while stepIndex 1
            // with old equipment gives Visible.
            return stepIndex == (hasOldEquipment ? 2 : 1) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
