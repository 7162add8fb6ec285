using System.Windows;
using Vallevik.Helper;

namespace Vallevik.View
{
    /// <summary>
    /// Tells that the order was sent, with the QR code of its bill to pay.
    /// </summary>
    public partial class CreateOrderSuccessWindow : BaseWindow
    {
        public CreateOrderSuccessWindow(bool isTry, string qrCode)
        {
            InitializeComponent();
            txtTitle.Text = isTry ? "试修派单成功" : "派单成功";
            if (!string.IsNullOrEmpty(qrCode))
            {
                txtPay.Visibility = qrImage.Visibility = Visibility.Visible;
                qrImage.Source = QrCodeHelper.Create(qrCode);
            }
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
