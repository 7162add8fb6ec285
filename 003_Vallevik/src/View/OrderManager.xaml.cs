/*
 * The order list page: it turns Messenger messages into UI actions, such as showing or hiding the
 * refuse-order popup, opening the CreateOrder dialog and then refreshing the list, and sizing the
 * operation column. Load, unload and page changes are forwarded as commands to
 * GlobalContext.Current.VM.OrderVM. All registrations are removed when the page unloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using Vallevik.Model;
using GalaSoft.MvvmLight.Messaging;
using Vallevik.Helper;

namespace Vallevik.View
{
    /// <summary>
    /// OrderManager.xaml 的交互逻辑
    /// </summary>
    public partial class OrderManager : Page
    {
        public OrderManager()
        {
            InitializeComponent();
            this.Unloaded += new RoutedEventHandler(OrderManager_Unloaded);

            Messenger.Default.Register<Object>(this, "openRefuseOrderPanel", (Object s) =>
            {
                // StaysOpen stays true for 200 ms after opening, so a click in that time does not
                // close the popup. Afterwards, a click outside closes it.
                popup_RefuseOrder.StaysOpen = true;
                popup_RefuseOrder.IsOpen = true;
                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(200);
                    this.popup_RefuseOrder.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        popup_RefuseOrder.StaysOpen = false;
                    }));
                });
            });


            // A new order (派单), or a returned one dispatched again (ReFaDanMenuCommand).
            Messenger.Default.Register<string>(this, "createOrder", p => Dispatcher.BeginInvoke((Action)(() =>
            {
                // The dialog is modal, so the order list refreshes only after it closes.
                new CreateOrder { Owner = MainWindow.Current }.ShowDialog();
                GlobalContext.Current.VM.OrderVM.RefreshOrderList();
            })));

            Loaded += (s, e) => GlobalContext.Current.VM.OrderVM.LoadCommand.Execute(null);

            // Sent from ReFaDanMenuCommand's worker thread.
            Messenger.Default.Register<Object>(this, "closeRefuseOrderPanel", (Object s) => Dispatcher.BeginInvoke((Action)(() =>
            {
                popup_RefuseOrder.IsOpen = false;
            })));

            // Widens the operation column for one slot more than the number received, at 80 px per
            // slot plus a 10 px gap on each side. For example, 2 becomes 3 slots: 3*80 + 4*10 =
            // 280 px.
            Messenger.Default.Register<int>(this, "calculationColumn", (int s) =>
            {
                s++;
                int width = s * 80 + ((s + 1) * 10);
                grid_operationColumn.Width = new GridLength(width);
            });
            
        }


        /// <summary>
        /// Removes this page's handlers, then lets the view model release what LoadCommand set up.
        /// </summary>
        void OrderManager_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister(this);
            GlobalContext.Current.VM.OrderVM.UnLoadCommand.Execute(null);
        }

        private void pageControl_OnPageIndexChanged(object sender, RoutedEventArgs e)
        {
            GlobalContext.Current.VM.OrderVM.OnPageIndexChangedCommand.Execute(null);
        }

       
        private void BtnOrder_Click(object sender, RoutedEventArgs e)
        {
            GlobalCommand.OpenFavouriteWindow();
        }
    }
}
