/*
 * Modal dialog that collects a follow-up comment: save closes it with a true dialog result, and
 * close or cancel close it with false. Show turns that result into the returned text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Vallevik.View;
using System.Windows.Threading;
using Vallevik.ViewModel;

namespace Vallevik.CalbeFen
{
    /// <summary>
    /// AppendCommentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AppendCommentWindow : BaseWindow
    {
        public AppendCommentWindow()
        {
            InitializeComponent();
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close(false);
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            this.Close(true);
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close(false);
        }

        /// <summary>
        /// Setting DialogResult is what ShowDialog hands back to Show, so it must be set before
        /// closing.
        /// </summary>
        private void Close(bool dialogResult)
        {
            this.DialogResult= dialogResult;
            this.Close();
        }

        /// <summary>
        /// Blocks until the dialog closes. Only save yields the typed text; any other way of
        /// closing yields an empty string.
        /// </summary>
        public static string Show()
        {
            var win = new AppendCommentWindow();
            if (win.ShowDialog() == true)
            {
                return win.txtCommentAgain.Text;
            }
            return string.Empty;
        }
    }
}
