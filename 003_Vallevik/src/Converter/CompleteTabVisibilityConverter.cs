/*
 * Decides whether one completion tab of an order page is shown. It works from the user type, a
 * list count, the order's status and sub-status, and the tab index given as the converter
 * parameter. The binding method unpacks and converts the raw bound values, then hands them to a
 * static overload that holds all the rules, so the rules can also be called from code without a
 * binding. A tab is hidden only for the status and sub-status pairs listed for it; every other
 * combination shows it.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using Vallevik.Model;
using Vallevik.Helper;
using Vallevik.CalbeFen;

namespace Vallevik.Converter
{
    public class CompleteTabVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the status and sub-status slots are checked for an unset binding; until both
            // resolve, the tab stays collapsed.
            if (values[2] == DependencyProperty.UnsetValue || values[3] == DependencyProperty.UnsetValue)
                return Visibility.Collapsed;
            var userType = System.Convert.ToInt32(values[0]);
            var listCount = System.Convert.ToInt32(values[1]);
            var status = (Model.Enums.OrderStatus)System.Convert.ToInt32(values[2]);
            var subStatus = (Model.Enums.OrderSubStatus)System.Convert.ToInt32(values[3]);
            var tabIndex = System.Convert.ToInt32(parameter);
            // The fifth value is optional: with only four bound values isLastRepairIndex is false,
            // which makes tab 3 always visible.
            var isLastRepairIndex = values.Length == 5 && System.Convert.ToBoolean(values[4]);
            return Convert((Model.Enums.UserType)userType, listCount, status, subStatus, tabIndex, isLastRepairIndex) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// stepIndex receives the bound list count; only the value 1 matters, and only for tab 2.
        /// </summary>
        public static bool Convert(Model.Enums.UserType userType, int stepIndex, Model.Enums.OrderStatus orderStatus, Model.Enums.OrderSubStatus orderSubStatus, int tabIndex, bool isLastRepairIndex)
        {
            // Tab 0 is never shown, for either user type.
            if (tabIndex == 0) //补底
                return false;
            if (userType == Model.Enums.UserType.影楼)
            {
                if (tabIndex == 1) //上传精修
                {
                    if (orderStatus == Model.Enums.OrderStatus.试修中 && (orderSubStatus == Model.Enums.OrderSubStatus.待处理 || orderSubStatus == Model.Enums.OrderSubStatus.处理中))
                        return false;
                    return true;
                }
                else if (tabIndex == 2) //精修补底
                {
                    // && binds tighter than ||, so stepIndex 1 hides this tab on its own whatever
                    // the status; otherwise it is hidden only for 服务中 with 待处理 or 处理中.
                    if ((stepIndex == 1) || orderStatus == Model.Enums.OrderStatus.服务中 && (orderSubStatus == Model.Enums.OrderSubStatus.待处理 || orderSubStatus == Model.Enums.OrderSubStatus.处理中))
                        return false;
                    return true;
                }
                else if (tabIndex == 3) //返修补底
                {
                    // Only the tab flagged as the last repair index can be hidden, and only during
                    // 返修中 with 待处理 or 处理中; earlier repair tabs always show.
                    if (isLastRepairIndex)
                    {
                        if ((orderStatus == Model.Enums.OrderStatus.返修中) && ((orderSubStatus == Model.Enums.OrderSubStatus.待处理) || (orderSubStatus == Model.Enums.OrderSubStatus.处理中)))
                            return false;
                    }
                    return true;
                }
            }
            else
            {
                // Non-影楼 users hide these tabs only on sub-status 待处理, so 处理中 already shows them:
                // tab 1 during 试修中 with 处理中 is visible here but hidden for 影楼.
                if (tabIndex == 1) //上传精修
                {
                    if (orderStatus == Model.Enums.OrderStatus.试修中 && orderSubStatus == Model.Enums.OrderSubStatus.待处理)
                        return false;
                    return true;
                }
                else if (tabIndex == 2) //精修补底
                {
                    if ((stepIndex == 1) || orderStatus == Model.Enums.OrderStatus.服务中 && orderSubStatus == Model.Enums.OrderSubStatus.待处理)
                        return false;
                    return true;
                }
            }
            // Any tab index outside 0 to 3 for 影楼, or outside 0 to 2 for other users, is shown.
            return true;
        }
    }
}
