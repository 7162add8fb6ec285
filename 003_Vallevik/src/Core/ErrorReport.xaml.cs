using System;
using System.Windows;
using Vallevik.View;

namespace Vallevik.Core
{
    /// <summary>
    /// Shows an error the program did not handle.
    /// </summary>
    public partial class ErrorReport : BaseWindow
    {
        public ErrorReport(Exception error)
        {
            InitializeComponent();
            txtError.Text = error == null ? string.Empty : error.ToString();
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
