using System.Windows;
using Vallevik.Model;
using Vallevik.Services;
using Vallevik.View;

namespace Vallevik.CalbeFen
{
    /// <summary>
    /// Asks a 工作室 why it sends an order back; the reasons come from the backend.
    /// </summary>
    public partial class RefuseOrderWindow : BaseWindow
    {
        public RefuseOrderWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The reason chosen, or null when cancelled.
        /// </summary>
        public static RefuseReason Show(Window owner)
        {
            var reasons = SystemConfigService.GetRefuseReason(GlobalContext.Current.BasicParam);
            if (!reasons.Success)
            {
                TJMessageBox.Show(owner, "提示", reasons.Error.Message);
                return null;
            }
            var window = new RefuseOrderWindow { Owner = owner };
            window.cbx_reason.ItemsSource = reasons.Result;
            window.cbx_reason.SelectedIndex = 0;
            return window.ShowDialog() == true ? window.cbx_reason.SelectedItem as RefuseReason : null;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = cbx_reason.SelectedItem != null;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
