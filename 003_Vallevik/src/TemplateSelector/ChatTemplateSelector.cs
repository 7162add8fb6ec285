/*
 * Picks the chat bubble template for an OrderChatMessage. System messages always get the system
 * text template. Other messages get a text, file or ask template, drawn on either the self side or
 * the other side.
 */
using System.Windows;
using System.Windows.Controls;
using Vallevik.Model;
using static Vallevik.Model.Enums;

namespace Vallevik.TemplateSelector
{
    public class ChatTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Self_TextTemplate { get; set; }
        public DataTemplate Self_FileTemplate { get; set; }
        public DataTemplate Self_AskTemplate { get; set; }
        public DataTemplate Other_TextTemplate { get; set; }
        public DataTemplate Other_FileTemplate { get; set; }
        public DataTemplate Other_AskTemplate { get; set; }
        public DataTemplate System_TextTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var message = item as OrderChatMessage;
            if (message.UserType == UserType.系统)
            {
                return System_TextTemplate;
            }
            // A message counts as self when its sender's UserType equals the signed-in customer's
            // UserType, so the side depends on user type rather than on the individual sender. For
            // a studio customer, every studio message is drawn on the self side.
            return SelectTemplate(message.MessageType, message.UserType == GlobalContext.Current.Customer.UserType);
        }

        private DataTemplate SelectTemplate(MessageType messageType, bool isSelf)
        {
            if (messageType == MessageType.文本消息)
            {
                if (!isSelf)
                    return Other_TextTemplate;
                else
                    return Self_TextTemplate;
            }
            else if (messageType == MessageType.文件消息)
            {
                if (!isSelf)
                    return Other_FileTemplate;
                else
                    return Self_FileTemplate;
            }
            else if (messageType == MessageType.询问消息)
            {
                if (!isSelf)
                    return Other_AskTemplate;
                else
                    return Self_AskTemplate;
            }
            // A message type other than the three handled ones yields null, so this selector
            // supplies no template for it.
            return null;
        }
    }
}
