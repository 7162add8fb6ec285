// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (Windows API Code Pack), which no registry
// here serves: only what FileDialogHelper and GlobalContext use. Files are picked with WPF's
// OpenFileDialog, folders with Windows Forms' FolderBrowserDialog (one folder at a time).
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            Extensions = extensionList.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => "*." + e.Trim().TrimStart('*', '.')).ToArray();
        }

        public string DisplayName { get; }

        public string[] Extensions { get; }
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        public string InitialDirectory { get; set; }

        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        public string FileName => FileNames.FirstOrDefault();

        public string[] FileNames { get; private set; } = new string[0];

        public CommonFileDialogResult ShowDialog(Window owner)
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = InitialDirectory ?? string.Empty })
                {
                    // Unlike the Code Pack, which opens its folder picker as a child of the owner
                    // window, this stub shows FolderBrowserDialog without passing the owner on.
                    if (dialog.ShowDialog() != DialogResult.OK) { return CommonFileDialogResult.Cancel; }
                    FileNames = new[] { dialog.SelectedPath };
                    return CommonFileDialogResult.Ok;
                }
            }
            var fileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = Multiselect,
                InitialDirectory = InitialDirectory ?? string.Empty,
                Filter = string.Join("|", Filters.Select(f => f.DisplayName + "|" + string.Join(";", f.Extensions)))
            };
            if (fileDialog.ShowDialog(owner) != true) { return CommonFileDialogResult.Cancel; }
            FileNames = fileDialog.FileNames;
            return CommonFileDialogResult.Ok;
        }

        /// <summary>
        /// Empty in this stub, whereas the Code Pack's Dispose releases the native dialog it wraps.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
