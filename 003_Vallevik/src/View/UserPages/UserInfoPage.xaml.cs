using System.Windows;
using System.Windows.Controls;
using Vallevik.ViewModel.UserPages;
using static Vallevik.Model.Enums;

namespace Vallevik.View.UserPages
{
    /// <summary>
    /// The account's profile, its edit (certification) and, for a 工作室, the deposit.
    /// </summary>
    public partial class UserInfoPage : Page
    {
        public UserInfoPage()
        {
            InitializeComponent();
            var studio = GlobalContext.Current.Customer.UserType == UserType.工作室;
            btn_deposit.Visibility = txtDeposit.Visibility = studio ? Visibility.Visible : Visibility.Collapsed;
            Loaded += (s, e) => ((UserInfoViewModel)DataContext).LoadCommand.Execute(null);
        }
    }
}
