/*
 * Shows a picture fetched in the background under an overlay text. Setting UrlSource calls
 * Refresh, which reads a local file when one exists at that path and downloads it otherwise. It
 * decodes the picture on a pool thread and hands it back to the UI thread through the Dispatcher.
 * Text is copied straight into the overlay TextBlock.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Vallevik.Component
{
    /// <summary>
    /// An image loaded off the UI thread from a local path or a URL, with a text over it (such as
    /// the progress of an upload).
    /// </summary>
    public class AsyncImage : UserControl
    {
        private readonly Image image = new Image { Stretch = Stretch.Uniform };
        /// <summary>
        /// Added to the Grid after the image, so it draws on top of it, centred.
        /// </summary>
        private readonly TextBlock text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        public static readonly DependencyProperty UrlSourceProperty =
            DependencyProperty.Register("UrlSource", typeof(string), typeof(AsyncImage), new PropertyMetadata(null, (s, e) => ((AsyncImage)s).Refresh()));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(AsyncImage), new PropertyMetadata(null, (s, e) => ((AsyncImage)s).text.Text = (string)e.NewValue));

        public AsyncImage()
        {
            var grid = new Grid();
            grid.Children.Add(image);
            grid.Children.Add(text);
            Content = grid;
        }

        public string UrlSource
        {
            get { return (string)GetValue(UrlSourceProperty); }
            set { SetValue(UrlSourceProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Loads UrlSource again; a newer call wins over one still loading.
        /// </summary>
        public void Refresh()
        {
            // Captured so the continuation can tell whether UrlSource changed while this load ran.
            var source = UrlSource;
            if (string.IsNullOrEmpty(source))
            {
                // An empty source clears the picture at once; any load still running then finds
                // UrlSource different from its source and is dropped.
                image.Source = null;
                return;
            }
            Task.Factory.StartNew(() =>
            {
                byte[] data = File.Exists(source) ? File.ReadAllBytes(source) : new WebClient().DownloadData(source);
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the bitmap no longer needs
                // the stream afterwards.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = new MemoryStream(data);
                bitmap.EndInit();
                // Frozen so the bitmap, built on a pool thread, can be used on the UI thread.
                bitmap.Freeze();
                return bitmap;
            }).ContinueWith(t => Dispatcher.BeginInvoke(new Action(() =>
            {
                if (source == UrlSource)
                {
                    // A failed read, download or decode leaves the picture empty rather than
                    // throwing.
                    image.Source = t.IsFaulted ? null : t.Result;
                }
            })));
        }
    }
}
