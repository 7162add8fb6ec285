/*
 * Picks the display name or logo URL shown beside one chat message of an order, from three bound
 * values and a converter parameter. The values must arrive in a fixed order: the order, the
 * signed-in customer, then the message. The parameter chooses the field. Whether the studio's or
 * the photographer's field comes back depends on two things: whether the message came from the
 * customer's own side, and whether the customer is a UserType.影楼.
 */
using Vallevik.Model;
using System;
using System.Windows.Data;
using System.Windows;

namespace Vallevik.Converter
{
    public class ChatInfoConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each slot is read with as, so a value of the wrong type becomes null and takes the
            // early return below instead of throwing.
            var order = values[0] as Order;
            var customer = values[1] as Customer;
            var chat = values[2] as OrderChatMessage;
            // Until the order, the signed-in customer and the message are all bound, there is
            // nothing to show.
            if (order == null || customer == null || chat == null)
            {
                return null;
            }
            // The parameter must be set, since ToString is called on it directly; matching ignores
            // case, so "Name" and "HeadUrl" work as well as the lowercase forms.
            var key = parameter.ToString().ToLower();
            // A message counts as the customer's own when its sender's UserType equals the
            // customer's UserType; individual users are not compared.
            var isSelf = customer.UserType == chat.UserType;
            // For both keys the studio field comes back exactly when isSelf differs from whether
            // the customer is 影楼. For example, a non-影楼 customer sees StudioName on own-side
            // messages and PhotographerName on the other side's, and a 影楼 customer sees the
            // reverse.
            if (key == "name")
            {
                if (isSelf)
                {
                    if (customer.UserType != Model.Enums.UserType.影楼)
                    {
                        return order.OrderInfo.StudioName;
                    }
                    else
                    {
                        return order.OrderInfo.PhotographerName;
                    }
                }
                else
                {
                    if (customer.UserType != Model.Enums.UserType.影楼)
                    {
                        return order.OrderInfo.PhotographerName;
                    }
                    else
                    {
                        return order.OrderInfo.StudioName;
                    }
                }
            }
            else if (key == "headurl")
            {
                // Mirrors the name branch case for case, returning the matching logo URL instead
                // of the name.
                if (isSelf)
                {
                    if (customer.UserType != Model.Enums.UserType.影楼)
                    {
                        return order.OrderInfo.StudioLogoUrl;
                    }
                    else
                    {
                        return order.OrderInfo.PhotographerLogoUrl;
                    }
                }
                else
                {
                    if (customer.UserType != Model.Enums.UserType.影楼)
                    {
                        return order.OrderInfo.PhotographerLogoUrl;
                    }
                    else
                    {
                        return order.OrderInfo.StudioLogoUrl;
                    }
                }
            }
            // Any parameter other than name or headurl ends here with an exception, not a fallback
            // value.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Bindings using this converter must be one-way; writing back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
