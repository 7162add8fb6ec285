/*
 * Writes a JPEG copy of an image file, scaled to a given pixel width, to a path it prepares first.
 * The source is read fully into memory, decoded at the reduced width, redrawn into a render target
 * and encoded. Any failure after the existence check returns false instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Vallevik.Helper
{
    public class ThumbNailImageHelper
    {
        /// <summary>
        /// 创建缩略图
        /// </summary>
        /// <param name="originalImagePath">原始图片地址</param>
        /// <param name="pixelWidth">缩略图宽度</param>
        /// <param name="savePath">缩略图的存储位置</param>
        public static bool CreateThumbnailImage(string originalImagePath, string savePath, int pixelWidth)
        {
            if (string.IsNullOrEmpty(originalImagePath) || !File.Exists(originalImagePath))
                return false;
            try
            {
                // The folder part is everything up to the last backslash. For example,
                // "thumbs\a.jpg" creates "thumbs\" if it is absent, while a bare file name yields
                // "" and skips folder creation.
                string newPath = savePath.Substring(0, savePath.LastIndexOf("\\") + 1);
                if (newPath != "" && !Directory.Exists(newPath))
                {
                    Directory.CreateDirectory(newPath);
                }
                if (File.Exists(savePath))
                {
                    // An existing thumbnail is deleted before decoding, so a later failure leaves
                    // no file at savePath.
                    File.Delete(savePath);
                }
                // Reading the bytes first means the source file is not held open while the image
                // decodes.
                var btImage = File.ReadAllBytes(originalImagePath);

                BitmapImage image1 = new BitmapImage();
                // OnLoad makes EndInit decode the whole stream at once, so the memory stream is
                // not needed afterwards.
                image1.CacheOption = BitmapCacheOption.OnLoad;
                image1.BeginInit();
                // With only DecodePixelWidth set, the height scales to keep the aspect ratio; a
                // width of 0 keeps the original size.
                if (pixelWidth != 0)
                {
                    image1.DecodePixelWidth = pixelWidth; //设置缩略图的宽度
                }
                //创建缩略图
                image1.StreamSource = new MemoryStream(btImage);
                image1.EndInit();
                // Freezing makes the bitmap read-only and usable from other threads.
                image1.Freeze();
                

                WriteableBitmap wb1 = new WriteableBitmap(image1);
                RenderTargetBitmap renderTarget = new RenderTargetBitmap(wb1.PixelWidth, wb1.PixelHeight, wb1.DpiX, wb1.DpiY, PixelFormats.Default);
                DrawingVisual dvisual = new DrawingVisual();
                using (var visualContext = dvisual.RenderOpen())
                    visualContext.DrawImage(wb1, new System.Windows.Rect(0, 0, wb1.Width, wb1.Height));//画出你需要的图片
                renderTarget.Render(dvisual);
                var encode = new JpegBitmapEncoder();
                encode.Frames.Add(BitmapFrame.Create(renderTarget));
                using (FileStream fs = new FileStream(savePath, FileMode.Create, FileAccess.Write))
                {
                    encode.Save(fs);
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
