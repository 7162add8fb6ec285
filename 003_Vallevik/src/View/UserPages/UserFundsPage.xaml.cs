/*
 * Funds page code-behind. It shows either the recharge or the withdraw button, depending on
 * whether the customer is a 影楼, and titles the records list to match. Paging events and loading
 * are forwarded to the UserFundsPageViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Vallevik.ViewModel.UserPages;
using static Vallevik.Model.Enums;

namespace Vallevik.View.UserPages
{
    /// <summary>
    /// Balance, account movements and recharges (影楼) or withdrawals (工作室), with export.
    /// </summary>
    public partial class UserFundsPage : Page
    {
        public UserFundsPage()
        {
            InitializeComponent();
            // Despite its name, this flag is simply true for the 影楼 user type; every other type
            // gets the withdraw layout.
            bool photographer = GlobalContext.Current.Customer.UserType == UserType.影楼;
            btn_recharge.Visibility = photographer ? Visibility.Visible : Visibility.Collapsed;
            btn_withdraw.Visibility = photographer ? Visibility.Collapsed : Visibility.Visible;
            txtRecords.Text = photographer ? "充值记录" : "提现记录";
            // Loading waits for the Loaded event, by which point the DataContext set in XAML is
            // available to VM.
            Loaded += (s, e) => VM.LoadCommand.Execute(null);
        }

        /// <summary>
        /// Throws an InvalidCastException if the DataContext is not a UserFundsPageViewModel.
        /// </summary>
        private UserFundsPageViewModel VM => (UserFundsPageViewModel)DataContext;

        /// <summary>
        /// Bill list pager: the view model reloads the bill for the new page index.
        /// </summary>
        private void bill_OnPageIndexChanged(object sender, RoutedEventArgs e)
        {
            VM.BillPageIndexChangeCommand.Execute(null);
        }

        /// <summary>
        /// Recharge or withdrawal records pager.
        /// </summary>
        private void records_OnPageIndexChanged(object sender, RoutedEventArgs e)
        {
            VM.RechargePageIndexChangeCommand.Execute(null);
        }
    }
}
