/*
 * Modal message boxes built from one window layout. Static helpers create a TJMessageBox, collapse
 * the parts a variant does not need, fill in the text and show it with ShowDialog. Show,
 * ShowDialog and ShowConfirm set IsDialog and an owner, so their buttons end the dialog with true
 * for OK and false for cancel or close. ShowIcon hides the buttons and text panels and shows a
 * success or failure icon instead. Text is shown either as one block or, when a second-level line
 * is given, as two lines.
 */
using System.Windows;
using System.Windows.Media;
using Vallevik.View;

namespace Vallevik.CalbeFen
{
    /// <summary>
    /// TJMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class TJMessageBox : BaseWindow
    {
        private bool IsDialog = false;

        /// <summary>
        /// Fill colours for the icon background in ShowIcon: the first is used for success, the
        /// second for failure.
        /// </summary>
        private Brush RightBgColor = new SolidColorBrush(Color.FromRgb(114, 202, 67));
        private Brush ErrorBgColor = new SolidColorBrush(Color.FromRgb(218, 55, 55));

        public TJMessageBox()
        {
            InitializeComponent();
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        private void Close(bool dialogResult)
        {
            //IsDialog 为true说明是模态窗口，如果不为true说明是标准窗口
            if (IsDialog)
            {
                // Setting DialogResult on a window opened with ShowDialog closes it and becomes
                // ShowDialog's return value. WPF rejects it on a window that was not shown
                // modally, which is why the IsDialog check guards it.
                this.DialogResult = dialogResult;
            }
            Close();
        }

        /// <summary>
        /// Shared setup for Show and ShowDialog. The owner defaults to MainWindow.Current, the icon
        /// and the cancel button are hidden, and a non-empty okText replaces the OK button's
        /// caption.
        /// </summary>
        private static TJMessageBox preShow(string title, string content, string contentLevel2 = "", string okText = null, Window owner = null)
        {
            var msgbox = new TJMessageBox()
            {
                Title = title,
                IsDialog = true,
                Owner = owner == null ? MainWindow.Current : owner,
            };

            msgbox.sp_icon.Visibility = Visibility.Collapsed;
            msgbox.btn_cancel.Visibility = Visibility.Collapsed;
            if (!string.IsNullOrEmpty(okText))
            {
                msgbox.btn_ok.Content = okText;
            }
            // A non-empty contentLevel2 switches to the two-line layout, with content as the first
            // line. Otherwise content fills the single block. For example, ("Saved", "") shows one
            // block, while ("Saved", "3 files") shows two lines.
            if (!string.IsNullOrEmpty(contentLevel2))
            {
                msgbox.txt_txtModel_level_1.Text = content;
                msgbox.txt_txtModel_level_2.Text = contentLevel2;
                msgbox.txt_txtModel_content.Visibility = Visibility.Collapsed;
            }
            else
            {
                msgbox.txt_txtModel_content.Text = content;
                msgbox.txt_txtModel_level_1.Visibility = Visibility.Collapsed;
                msgbox.txt_txtModel_level_2.Visibility = Visibility.Collapsed;
            }
            return msgbox;
        }

        public static void ShowDialog(Window owner, string title, string content, string contentLevel2 = "")
        {
            TJMessageBox.preShow(title, content, contentLevel2, null, owner).ShowDialog();
        }

        public static bool? Show(Window owner, string title, string content, string contentLevel2 = "", string okText = null)
        {
            var msgbox = TJMessageBox.preShow(title, content, contentLevel2,okText, owner);
            // Returns true when OK was pressed and false when cancel or close was used.
            return msgbox.ShowDialog();
        }

        public static void ShowIcon(string title, string content, bool status = true)
        {
            // IsDialog stays false and no owner is set, so a click on the close button only closes
            // the window without setting a DialogResult.
            var msgbox = new TJMessageBox()
            {
                Title = title
            };

            msgbox.sp_btn.Visibility = Visibility.Collapsed;
            msgbox.txt_txtModel_content.Visibility = Visibility.Collapsed;
            msgbox.txt_txtModel_level_1.Visibility = Visibility.Collapsed;
            msgbox.txt_txtModel_level_2.Visibility = Visibility.Collapsed;

            msgbox.txt_iconModel_content.Text = content;
            //status为true 表示成功，否则表示失败
            msgbox.iconBg.Fill = status ? msgbox.RightBgColor : msgbox.ErrorBgColor;
            // The icon's shape comes from an application resource style chosen by status. The as
            // cast yields null if the key holds something other than a Style.
            msgbox.iconPath.Style = Application.Current.Resources[status ? "rightPath" : "closePath"] as Style;

            msgbox.ShowDialog();
        }

        /// <summary>
        /// Uses the same layout as Show but keeps the cancel button visible and always keeps the
        /// default OK caption. The caller can therefore tell a confirmation (true) from a refusal
        /// (false).
        /// </summary>
        public static bool? ShowConfirm(Window owner, string title, string content, string contentLevel2 = "")
        {
            var msgbox = new TJMessageBox()
            {
                Title = title,
                IsDialog = true,
                Owner = owner == null ? MainWindow.Current : owner,
            };

            msgbox.sp_icon.Visibility = Visibility.Collapsed;
            if (!string.IsNullOrEmpty(contentLevel2))
            {
                msgbox.txt_txtModel_level_1.Text = content;
                msgbox.txt_txtModel_level_2.Text = contentLevel2;
                msgbox.txt_txtModel_content.Visibility = Visibility.Collapsed;
            }
            else
            {
                msgbox.txt_txtModel_content.Text = content;
                msgbox.txt_txtModel_level_1.Visibility = Visibility.Collapsed;
                msgbox.txt_txtModel_level_2.Visibility = Visibility.Collapsed;
            }
            return msgbox.ShowDialog();
        }
    }
}
