/*
 * Hosts the order detail view. On construction it records itself in a static field and subscribes
 * to the view model's CurrentOrder changes, which rebuild the stage steps and scroll the chat to
 * the bottom. On unload it drops every Messenger registration held for this instance.
 */
using System.Windows;
using System.Windows.Controls;
using Vallevik.Component;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace Vallevik.CalbeFen
{
    public partial class NewOrderDetailControl : UserControl
    {
        public static NewOrderDetailControl Current;

        public NewOrderDetailControl()
        {
            Current = this;
            InitializeComponent();
            this.Unloaded += NewOrderDetailControl_Unloaded;
            // The stage tabs follow the order shown.
            var vm = (ViewModel.NewOrderDetailViewModel)DataContext;
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CurrentOrder" && vm.CurrentOrder != null)
                {
                    // The update is queued on the dispatcher instead of running inside the change
                    // notification, so it happens after the current handler returns.
                    Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        orderStep.CreateStep(vm.CurrentOrder.OrderStatus, vm.CurrentOrder.OrderSubStatus, vm.CurrentOrder.OrderInfo.IsTry, true, new System.Collections.Generic.List<string>());
                        ScrollChatToEnd();
                    }));
                }
            };
        }

        void NewOrderDetailControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // 解除所有消息注册关系 [避免产生内存泄漏]
            Messenger.Default.Unregister(this);
        }   

        public void ScrollChatToEnd()
        {
            double height = this.chatScrollViewer.ScrollableHeight;
            // When ScrollableHeight is 0 the content already fits, so there is nothing to scroll.
            if (height > 0)
                this.chatScrollViewer.ScrollToVerticalOffset(height);
        }
    }
}
