/*
 * Shows a read-only summary of a new order (budget price, studio name, time requirement and photo
 * count) and lets the user confirm or back out. Confirming closes the window with DialogResult set
 * to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vallevik.CalbeFen
{
    /// <summary>
    /// CreateOrderComfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CreateOrderComfirmWindow : Vallevik.View.BaseWindow
    {
        public CreateOrderComfirmWindow(decimal budgetPrice, string studioName, string timeRequire, int photoCount)
        {
            InitializeComponent();
            this.txtPrice.Text = budgetPrice.ToString();
            this.txtStudioName.Text = studioName;
            this.txtTimeRequire.Text = timeRequire;
            this.txtPhotoCount.Text = photoCount.ToString();            
        }

        /// <summary>
        /// Setting DialogResult before Close is what a ShowDialog caller reads as confirmation.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so a ShowDialog caller receives false.
            this.Close();
        }
    }
}
