/*
 * Wraps the Windows API Code Pack open dialog to pick files or folders, rejecting any selection
 * that holds a file above a size limit. Each picker sets the start folder, adds filters for file
 * picks, and shows the dialog modally to the owner. It then runs each chosen path through
 * FileIsTooLarge, which tells the user about the oversized file. Folder picks are checked
 * recursively by IsTooLarge, which counts only files whose extension is in
 * GlobalContext.Current.Filters. The limit defaults to GlobalContext.MaxImageSize, and each picker
 * catches its own exceptions and shows them in a message box.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Vallevik.Model;
using Vallevik.CalbeFen;

namespace Vallevik.Helper
{
    public class FileDialogHelper
    {
        /// <summary>
        /// 选择单个文件
        /// </summary>
        /// <param name="defaultPath"></param>
        /// <param name="filters"></param>
        /// <param name="owner"></param>
        /// <param name="maxFileSize"></param>
        /// <returns>若返回值为空字符串则需要提示“文件过大”，否则为选择的文件路径，若为null则表示什么也未选择</returns>
        public static string SelectFile(string defaultPath, IList<CommonFileDialogFilter> filters, Window owner, long? maxFileSize = null)
        {
            try
            {
                // The using block disposes the dialog on every return path, including cancel and
                // errors.
                using (var fileDialog = new CommonOpenFileDialog { IsFolderPicker = false })
                {
                    if (!string.IsNullOrEmpty(defaultPath))
                        fileDialog.InitialDirectory = defaultPath;
                    if (filters != null && filters.Count() > 0)
                        foreach (var fil in filters)
                            fileDialog.Filters.Add(fil);
                    // Cancelling returns null, which lets callers tell no selection apart from the
                    // empty string of a size rejection.
                    if (fileDialog.ShowDialog(owner) == CommonFileDialogResult.Ok)
                    {
                        var fileInfo = new FileInfo(fileDialog.FileName);
                        if (fileInfo == null)
                            return string.Empty;
                        // The size limit falls back to GlobalContext.MaxImageSize when maxFileSize
                        // is null.
                        if (FileIsTooLarge(owner, fileInfo, maxFileSize ?? GlobalContext.MaxImageSize))
                            return string.Empty;
                        return fileDialog.FileName;
                    }
                    else
                        return null;
                }
            }
            catch (Exception e)
            {
                // Any exception also yields an empty string after the error box, so callers see it
                // the same way as a size rejection.
                TJMessageBox.ShowDialog(owner, "错误", e.Message);
                return string.Empty;
            }
        }
        /// <param name="defaultPath"></param>
        /// <param name="filters"></param>
        /// <param name="owner"></param>
        /// <param name="maxFileSize"></param>
        /// <returns>返回null表示未选择，返回空表示文件过大或其它错误</returns>
        public static IList<string> SelectMultiFile(string defaultPath, IList<CommonFileDialogFilter> filters, Window owner, long? maxFileSize = null)
        {
            try
            {
                using (var fileDialog = new CommonOpenFileDialog { IsFolderPicker = false, Multiselect = true })
                {
                    if (!string.IsNullOrEmpty(defaultPath))
                        fileDialog.InitialDirectory = defaultPath;
                    if (filters != null && filters.Count() > 0)
                        foreach (var fil in filters)
                            fileDialog.Filters.Add(fil);
                    if (fileDialog.ShowDialog(owner) == CommonFileDialogResult.Ok)
                    {
                        var files = fileDialog.FileNames;
                        // One oversized file rejects the whole selection: the loop stops there and
                        // an empty list comes back, not the remaining files.
                        foreach (var file in files)
                        {
                            var fileInfo = new FileInfo(file);
                            if (FileIsTooLarge(owner, fileInfo, maxFileSize ?? GlobalContext.MaxImageSize))
                                return new List<string>();
                        }
                        return files;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike SelectFile, an exception here returns null, the same value as a cancelled
                // dialog.
                TJMessageBox.ShowDialog(owner, "错误", e.Message);
                return null;
            }
        }
        /// <summary>
        /// 选择文件夹
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="defaultPath"></param>
        /// <param name="maxFileSize"></param>
        /// <returns></returns>
        public static IList<string> SelectFolder(Window owner, string defaultPath = "", long? maxFileSize = null)
        {
            try
            {
                using (var dialog = new CommonOpenFileDialog { IsFolderPicker = true, Multiselect = true })
                {
                    if (!string.IsNullOrEmpty(defaultPath))
                        dialog.InitialDirectory = defaultPath;
                    if (dialog.ShowDialog(owner) == CommonFileDialogResult.Ok)
                    {
                        // Each chosen folder is scanned with all its subfolders before anything is
                        // returned; the first folder holding an oversized file makes the whole
                        // result null.
                        foreach (var filename in dialog.FileNames)
                        {
                            // maxFileSize may still be null here; FileIsTooLarge then applies
                            // GlobalContext.MaxImageSize.
                            if (IsTooLarge(owner, new DirectoryInfo(filename), maxFileSize))
                                return null;
                        }
                        return dialog.FileNames;
                    }
                    else
                        return null;
                }
            }
            catch (Exception e)
            {
                TJMessageBox.ShowDialog(owner, "错误", e.Message);
                return null;
            }
        }

        public static string SelectSingleFolder(Window owner, string defaultPath = "", long? maxFileSize = null)
        {
            try
            {
                using (var dialog = new CommonOpenFileDialog { IsFolderPicker = true, Multiselect = false })
                {
                    if (!string.IsNullOrEmpty(defaultPath))
                        dialog.InitialDirectory = defaultPath;
                    if (dialog.ShowDialog(owner) == CommonFileDialogResult.Ok)
                    {
                        var dir = new DirectoryInfo(dialog.FileName);
                        // An oversized file anywhere under the folder returns null, the same as
                        // cancelling.
                        if (IsTooLarge(owner, dir, maxFileSize))
                            return null;
                        return dialog.FileName;
                    }
                    else
                        return null;
                }
            }
            catch (Exception e)
            {
                TJMessageBox.ShowDialog(owner, "错误", e.Message);
                // An exception returns an empty string, unlike the null of a cancel or size
                // rejection.
                return string.Empty;
            }
        }
        public static bool IsTooLarge(Window owner, DirectoryInfo directoryInfo, long? maxFileSize = null)
        {
            // Only files whose lowercase extension, with the leading dot FileInfo.Extension
            // includes, appears in GlobalContext.Current.Filters are measured, so matching entries
            // need to be lowercase and dotted like ".jpg"; other files are ignored whatever their
            // size.
            foreach (var file in directoryInfo.GetFiles().Where(f => GlobalContext.Current.Filters.Contains(f.Extension.ToLower())).ToList())
            {
                if (FileIsTooLarge(owner, file, maxFileSize))
                    return true;
            }
            // Subfolders are searched depth first and the search stops at the first oversized
            // file, so the user sees at most one size message; errors from GetFiles or
            // GetDirectories go to the calling picker's catch.
            foreach (var dir in directoryInfo.GetDirectories())
            {
                if (IsTooLarge(owner, dir, maxFileSize))
                    return true;
            }
            return false;
        }
        public static bool FileIsTooLarge(Window owner, FileInfo fileInfo, long? maxFileSize = null)
        {
            var fSize = GlobalContext.MaxImageSize;
            if (maxFileSize.HasValue)
                fSize = maxFileSize.Value;
            // The comparison is strict, so a file exactly at the limit is accepted.
            if (fileInfo.Length > fSize)
            {
                // The limit is shown in whole megabytes by integer division, e.g. 5242880 bytes
                // shows 5 and 3000000 bytes shows 2.
                TJMessageBox.Show(owner, "提示", string.Format("请选择不大于{0}MB的图片", fSize / 1024 / 1024));
                return true;
            }
            return false;
        }
    }
}
