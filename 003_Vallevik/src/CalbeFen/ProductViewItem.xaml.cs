using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Vallevik.Helper;
using Vallevik.Model.Api_Entites;
using Vallevik.View;

namespace Vallevik.CalbeFen
{
    /// <summary>
    /// ProductViewItem.xaml 的交互逻辑
    /// </summary>
    public partial class ProductViewItem : UserControl
    {
        StudioSearchResultItem data;
        WebClient downloader;
        string tempSavePath;
        string partPath;
        public ProductViewItem(StudioSearchResultItem data)
        {
            InitializeComponent();
            this.data = data;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lblProductName.Text = data.PhotoTypeName;
            lblPrice.Text = String.Format("{0}元", data.Price);
            lblStudioName.Text = data.Name;
            // The cache file name comes from the photo URL, so each URL maps to one file that is
            // reused across loads and runs.
            var filename = StringHelper.HashQiniuUrl(data.PhotoUrl);
            // The cache lives under the current working directory, not the executable's folder.
            var cachePath = Path.Combine(Directory.GetCurrentDirectory(), "temp");
            if (!Directory.Exists(cachePath)) Directory.CreateDirectory(cachePath);
            tempSavePath = Path.Combine(cachePath, filename + ".jpg");
            // A file that exists is complete, because a download becomes the cache file only once
            // it has finished.
            if (File.Exists(tempSavePath))
            {
                displayLocalImage(tempSavePath);
            }
            else
            {
                downloadImage(data.PhotoUrl);
            }
        }

        private void displayLocalImage(String file)
        {
            try
            {
                var imageSource = new BitmapImage();
                imageSource.BeginInit();
                // OnLoad reads the whole file at EndInit, so the file is not kept open and can
                // later be overwritten or deleted.
                imageSource.CacheOption = BitmapCacheOption.OnLoad;
                imageSource.UriSource = new Uri(file);
                imageSource.EndInit();
                img.Source = imageSource;
            }
            catch
            {
                // A cache file that does not decode is dropped, so the next load downloads it again.
                File.Delete(file);
            }
        }

        private void downloadImage(String url)
        {
            downloader = new WebClient();
            downloader.DownloadFileCompleted += DownloadClient_DownloadFileCompleted;
            // Downloads into a part file of its own, so no other card or later run sees it before
            // the completion handler makes it the cache file.
            partPath = tempSavePath + "." + Guid.NewGuid().ToString("N") + ".part";
            downloader.DownloadFileAsync(new Uri(url), partPath);
        }

        /// <summary>
        /// WebClient raises this on the thread that started the download, here the UI thread, so
        /// img can be set directly.
        /// </summary>
        void DownloadClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                downloader.Dispose();
                if (e.Cancelled)
                {
                    // Cancelled or failed downloads remove the partial file, so the next load
                    // retries instead of showing a broken image.
                    removeTempFile();
                }
                else if (e.Error != null)
                {
                    removeTempFile();
                }
                else
                {
                    // Another card with the same photo may have finished first.
                    if (File.Exists(tempSavePath)) removeTempFile(); else File.Move(partPath, tempSavePath);
                    displayLocalImage(tempSavePath);
                }
            }
            catch { }
        }

        private void removeTempFile()
        {
            File.Delete(partPath);
        }

        /// <summary>
        /// Preview fires before any child handles the click, so a click anywhere on the card opens
        /// the modal studio window.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var d = new StudioDetailWindow(data.StudioGuid, data.StudioId, data.Name, data.PhotoTypeId);
            d.Owner = MainWindow.Current;
            d.ShowDialog();
        }
    }
}
