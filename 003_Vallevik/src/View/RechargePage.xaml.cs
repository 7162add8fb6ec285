/*
 * Recharge window that shows the view model's QrCode as a QR image whenever that property changes.
 * The image is hidden while the text is empty.
 */
using System;
using System.Windows;
using Vallevik.Helper;
using Vallevik.ViewModel;

namespace Vallevik.View
{
    /// <summary>
    /// Recharge or withdraw (RechargeViewModel); a recharge bill shows as a QR code to pay by.
    /// </summary>
    public partial class RechargePage : BaseWindow
    {
        public RechargePage()
        {
            InitializeComponent();
            var vm = (RechargeViewModel)DataContext;
            // A named handler is needed so that it can be removed when the window closes.
            System.ComponentModel.PropertyChangedEventHandler showQrCode = (s, e) =>
            {
                if (e.PropertyName == "QrCode")
                {
                    Dispatcher.BeginInvoke(new Action(() => ShowQrCode(vm.QrCode)));
                }
            };
            vm.PropertyChanged += showQrCode;
            Closed += (s, e) => vm.PropertyChanged -= showQrCode;
            Loaded += (s, e) => vm.LoadCommand.Execute(null);
        }

        private void ShowQrCode(string text)
        {
            // Empty text hides the image and keeps its old source. A non-empty text makes a new
            // image from the QR text.
            qrImage.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            qrImage.Source = QrCodeHelper.Create(text);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
