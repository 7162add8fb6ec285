/*
 * Decides whether a download button shows, from the user type, order status, sub-status and
 * current tab index, bound in that order. Both kinds of user need the order to be 服务中, 试修中, 返修中 or
 * 完成. They differ in which sub-statuses and which tab allow the button.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Vallevik.Converter
{
    public class DownloadBtnVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the two status slots are checked for an unset binding; values[0] and values[3]
            // are converted directly.
            if (values[1] == DependencyProperty.UnsetValue || values[2] == DependencyProperty.UnsetValue)
                return Visibility.Collapsed;
            var userType = System.Convert.ToInt32(values[0]);

            var status = (Model.Enums.OrderStatus)System.Convert.ToInt32(values[1]);
            var subStatus = (Model.Enums.OrderSubStatus)System.Convert.ToInt32(values[2]);
            var tabIndex = System.Convert.ToInt32(values[3]);

            if (userType == 1)//影楼
            {
                // User type 1 sees the button only on tab 2, and only once the sub-status is
                // 处理完成待确认 or 完成.
                if ((status == Model.Enums.OrderStatus.服务中 || status == Model.Enums.OrderStatus.试修中 || status == Model.Enums.OrderStatus.返修中 || status == Model.Enums.OrderStatus.完成) && (subStatus == Model.Enums.OrderSubStatus.处理完成待确认 || subStatus == Model.Enums.OrderSubStatus.完成) && tabIndex == 2)
                {
                    return Visibility.Visible;
                }
            }
            else
            {
                // Every other user type sees it on tab 1 for any sub-status except 待处理, so 处理中
                // already qualifies.
                if ((status == Model.Enums.OrderStatus.服务中 || status == Model.Enums.OrderStatus.试修中 || status == Model.Enums.OrderStatus.返修中 || status == Model.Enums.OrderStatus.完成) && (subStatus != Model.Enums.OrderSubStatus.待处理) && tabIndex == 1)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
