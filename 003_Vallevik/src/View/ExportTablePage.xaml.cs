/*
 * Export window that waits for the view model to send the full path of the exported file. It then
 * shows that path and, if the file exists, opens Explorer with the file selected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Vallevik.ViewModel;

namespace Vallevik.View
{
    /// <summary>
    /// Exports the bill of a date range as an xlsx file, then shows where it went.
    /// </summary>
    public partial class ExportTablePage : BaseWindow
    {
        public static ExportTablePage Current;

        public ExportTablePage()
        {
            Current = this;
            InitializeComponent();
            Messenger.Default.Register<string>(this, "sendFullPath", path => Dispatcher.BeginInvoke(new Action(() =>
            {
                txtPath.Text = "已导出到：" + path;
                // Explorer opens only for an existing file. The path is quoted after /select, so
                // folders with spaces still work.
                if (File.Exists(path))
                {
                    Process.Start("explorer.exe", "/select,\"" + path + "\"");
                }
            })));
            Loaded += (s, e) => ((ExportTableViewModel)DataContext).LoadCommand.Execute(null);
            // Unregistering on close keeps later exports from reaching this closed window.
            Closed += (s, e) => Messenger.Default.Unregister(this);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
