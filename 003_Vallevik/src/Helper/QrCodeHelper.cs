using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using QRCoder;

namespace Vallevik.Helper
{
    public static class QrCodeHelper
    {
        /// <summary>
        /// The QR code of a text (a bill to pay), as an image to show.
        /// </summary>
        public static BitmapImage Create(string text)
        {
            var stream = new MemoryStream();
            new QRCode(new QRCodeGenerator().CreateQrCode(text, QRCodeGenerator.ECCLevel.Q)).GetGraphic(10).Save(stream, ImageFormat.Png);
            stream.Position = 0;
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            return bitmap;
        }
    }
}
