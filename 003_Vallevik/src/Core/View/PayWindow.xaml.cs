/*
 * Shows a payment QR code for one order. PayWindow keeps the order id and total from its
 * constructor. On Loaded it asks OrderService for the QR payload on a worker task, then switches
 * to the UI dispatcher to render the code with QRCoder into a frozen BitmapImage or to show the
 * error. All three buttons only close the window. ProductViewerImage is a separate MvvmLight view
 * model holding three photo URLs, and each setter raises PropertyChanged on every set, even when
 * the value is unchanged.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using QRCoder;
using Vallevik.Model;
using Vallevik.Services;
using Vallevik.CalbeFen;
using Vallevik.View;

namespace Vallevik.Core.View
{
    /// <summary>
    /// PayWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PayWindow :BaseWindow
    {
        private  string orderGuid;
        private  double orderTotal;
        /// <summary>
        /// The fields are set before InitializeComponent, so both values are ready by the time
        /// Loaded fires.
        /// </summary>
        public PayWindow(string orderGuid, double orderTotal)
        {
            this.orderGuid = orderGuid;
            this.orderTotal = orderTotal;

            InitializeComponent();
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The total uses default double formatting, so 12.5 shows as "12.5" with no currency
            // padding.
            this.lblOrderTotal.Text = orderTotal.ToString();

            // The request runs on a pool thread so the window stays responsive. Controls are
            // touched only inside the dispatcher callback, because WPF elements may only be
            // changed on their own thread.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var response = OrderService.GetOrderPayQrCode(this.orderGuid, GlobalContext.Current.BasicParam);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (response.Success)
                    {
                        QRCodeGenerator qrGenerator = new QRCodeGenerator();
                        // ECC level Q lets a scanner recover the code with about a quarter of it
                        // damaged. GetGraphic(20) draws each module 20 pixels wide.
                        QRCodeData qrCodeData = qrGenerator.CreateQrCode(response.Result, QRCodeGenerator.ECCLevel.Q);
                        QRCode qrCode = new QRCode(qrCodeData);
                        var qrImg = qrCode.GetGraphic(20);

                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;

                        var ms = new MemoryStream();
                        qrImg.Save(ms, ImageFormat.Jpeg);
                        // Save leaves the stream position at the end; without rewinding, the
                        // decoder would read no data.
                        ms.Position = 0;

                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = ms;
                        bitmapImage.EndInit();
                        // OnLoad makes EndInit read the whole stream into the image, and Freeze
                        // makes the bitmap immutable, so it no longer depends on the stream or on
                        // the thread.
                        bitmapImage.Freeze();

                        this.qrImage.Source = bitmapImage;
                    }
                    else
                    {
                        // On failure no image is set, and the error text from the response is
                        // shown in a message box owned by this window.
                        TJMessageBox.Show(this, "错误", response.Error.Message);
                    }
                }));
            });

        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Like the other two buttons, this only closes the window; no payment state is checked
        /// here.
        /// </summary>
        private void BtnPayOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnAfterPay_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

    /// <summary>
    /// Bound view model for one product image, holding the modified thumbnail, original full-size
    /// and modified full-size URLs.
    /// </summary>
    public class ProductViewerImage
        :GalaSoft.MvvmLight.ViewModelBase
    {
        private string modifyPhotoThumbUrl;
        public string ModifyPhotoThumbUrl
        {
            get { return modifyPhotoThumbUrl; }
            set
            {
                modifyPhotoThumbUrl = value;
                RaisePropertyChanged(nameof(ModifyPhotoThumbUrl));
            }
        }

        private string originalPhotoFullUrl;
        public string OriginalPhotoFullUrl
        {
            get { return originalPhotoFullUrl; }
            set
            {
                originalPhotoFullUrl = value;
                RaisePropertyChanged(nameof(OriginalPhotoFullUrl));
            }
        }

        private string modifyPhotoFullUrl;
        public string ModifyPhotoFullUrl
        {
            get { return modifyPhotoFullUrl; }
            set
            {
                modifyPhotoFullUrl = value;
                RaisePropertyChanged(nameof(ModifyPhotoFullUrl));
            }
        }
    }
}
