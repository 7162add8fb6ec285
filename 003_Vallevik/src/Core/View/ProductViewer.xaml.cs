/*
 * Pages through sample image pairs given as JSON. The constructor parses the list and shows the
 * requested entry. The buttons step index by one, and each step points the two AsyncImage controls
 * at the new URLs.
 */
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using Vallevik.View;

namespace Vallevik.Core.View
{
    /// <summary>
    /// A product's sample pairs (original and retouched) from the studio page, one at a time.
    /// </summary>
    public partial class ProductViewer : BaseWindow
    {
        private readonly List<ProductViewerImage> images;
        private int index;

        /// <param name="data">The pairs as JSON, ProductViewerImage's fields.</param>
        public ProductViewer(string data, int index)
        {
            InitializeComponent();
            // A JSON null yields an empty list, so Show then ignores every index.
            images = JsonConvert.DeserializeObject<List<ProductViewerImage>>(data) ?? new List<ProductViewerImage>();
            Show(index);
        }

        private void Show(int i)
        {
            // Out-of-range steps are ignored, so previous on the first pair and next on the last
            // do nothing; an invalid start index leaves index at 0.
            if (i < 0 || i >= images.Count)
            {
                return;
            }
            index = i;
            txtIndex.Text = string.Format("{0} / {1}", index + 1, images.Count);
            originalImage.UrlSource = images[index].OriginalPhotoFullUrl;
            modifyImage.UrlSource = images[index].ModifyPhotoFullUrl;
        }

        private void btn_previous_Click(object sender, RoutedEventArgs e)
        {
            Show(index - 1);
        }

        private void btn_next_Click(object sender, RoutedEventArgs e)
        {
            Show(index + 1);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
