/*
 * Exports the customer's balance records between StartDate and EndDate to an Excel workbook in a
 * folder the user picks. exportTable shows the folder dialog, sets ExportIndex to 1 and runs the
 * fetch and the write on a background task. The service used depends on CustomerInfo.UserType.
 * exportData builds the sheet with EPPlus, names the file from the two dates and replaces any file
 * of that name. A continuation then sets ExportIndex to its final value and shows any error.
 */
using System;
using System.Windows.Forms;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Vallevik.Model;
using System.Windows.Input;
using Vallevik.Services;
using Vallevik.CalbeFen;
using Vallevik.View;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using static Vallevik.Model.Enums;
using System.IO;
using OfficeOpenXml.Style;
using OfficeOpenXml;
using Newtonsoft.Json;

namespace Vallevik.ViewModel
{
    public class ExportTableViewModel : BaseViewModel
    {
        private CustomerInfo customerInfo;
        /// <summary>
        /// Both dates start as the moment the view model is constructed.
        /// </summary>
        private DateTime startDate = DateTime.Now;
        private DateTime endDate = DateTime.Now;

        public CustomerInfo CustomerInfo
        {
            get { return customerInfo; }
            set
            {
                customerInfo = value;
                RaisePropertyChanged("CustomerInfo");
            }
        }
        private string message;
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                RaisePropertyChanged("Message");
            }
        }
        private string excelFileName;
        public string ExcelFileName
        {
            get { return excelFileName; }
            set
            {
                excelFileName = value;
                RaisePropertyChanged("ExcelFileName");
            }
        }
        private int exportIndex;
        public int ExportIndex
        {
            get { return exportIndex; }
            set
            {
                exportIndex = value;
                RaisePropertyChanged("ExportIndex");
            }
        }
        public DateTime StartDate
        {
            get { return startDate; }
            set
            {
                startDate = value;
                RaisePropertyChanged("StartDate");
            }
        }
        public DateTime EndDate
        {
            get { return endDate; }
            set
            {
                endDate = value;
                RaisePropertyChanged("EndDate");
            }
        }

        public ExportTableViewModel()
        {
            ExportTableCommand = new RelayCommand(exportTable);
        }

        protected override void Load()
        {
            // The JSON round trip builds a separate CustomerInfo, so changes made through this
            // property do not reach GlobalContext.Current.CustomerInfo.
            string customerInfoString = JsonConvert.SerializeObject(GlobalContext.Current.CustomerInfo);
            CustomerInfo = JsonConvert.DeserializeObject<CustomerInfo>(customerInfoString);
            ExportIndex = 0;
        }
        /// <summary>
        /// Setting a directory creates it when it is missing. A null value throws at once, because
        /// Exists is read right away.
        /// </summary>
        private DirectoryInfo _outputDir;
        public DirectoryInfo OutputDir
        {
            get
            {
                return _outputDir;
            }
            set
            {
                _outputDir = value;
                if (!_outputDir.Exists)
                    _outputDir.Create();
            }
        }
        public ICommand ExportTableCommand { get; set; }

        private void exportTable()
        {
            // The dialog is disposed after it closes, whatever the result. Cancelling changes
            // nothing else.
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            string path = "";
            Task task = null;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                path = dialog.SelectedPath;
                ExportIndex = 1;
                // A failed export leaves no file name, so no earlier file is shown as its result.
                ExcelFileName = null;
                task = Task.Factory.StartNew(() =>
                {
                    ApiResponse<BalanceRecord> response = null;
                    // 影楼 users go to PhotoGrapherService and all others to PhotoStudioService.
                    // Both ask for up to Int32.MaxValue records from index 0, so the whole range
                    // arrives in one call.
                    if (CustomerInfo.UserType == UserType.影楼)
                    {
                        response = PhotoGrapherService.GetAccountRecordList(0, Int32.MaxValue, GlobalContext.Current.BasicParam,
                        StartDate, EndDate);
                    }
                    else
                    {
                        response = PhotoStudioService.GetAccountRecordList(0, Int32.MaxValue, GlobalContext.Current.BasicParam,
                        StartDate, EndDate);
                    }
                    if (!response.Success)
                    {
                        // The message box is posted to the UI thread. The task then ends normally
                        // without writing anything, so ExcelFileName stays null and the
                        // continuation sets ExportIndex back to 0.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            TJMessageBox.Show(ExportTablePage.Current,
                                    "充值/提现记录加载失败",
                                    response.Error.Message,
                                    string.Empty)));
                        return;
                    }
                    exportData(response.Result.Items, path);
                });
                // The window stays free while the task runs: ExportIndex 2 and the path message
                // come after it has finished, and a failure to write the file is shown instead.
                task.ContinueWith(t =>
                {
                    // An exception from inside the task, such as a failed save, arrives wrapped in
                    // an AggregateException, and its inner message is shown. This check comes
                    // before the file-name test, so a save that throws still gives 0.
                    if (t.IsFaulted)
                    {
                        ExportIndex = 0;
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            TJMessageBox.Show(ExportTablePage.Current, "导出失败", t.Exception.InnerException.Message, string.Empty)));
                        return;
                    }
                    // Done, and the path sent, only when this export wrote a file.
                    ExportIndex = string.IsNullOrEmpty(ExcelFileName) ? 0 : 2;
                    if (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(ExcelFileName))
                    {
                        Messenger.Default.Send(path + @"\" + ExcelFileName, "sendFullPath");
                    }
                });
            }
            dialog.Dispose();
        }
        /// <summary>
        /// Runs on the background task and assigns OutputDir first, which creates the chosen folder
        /// if needed.
        /// </summary>
        private void exportData(IList<BalanceRecordInfo> dataStream, string path)
        {
            OutputDir = new DirectoryInfo(path);
            using (ExcelPackage pkg = new ExcelPackage())
            {
                var sheet1 = pkg.Workbook.Worksheets.Add("消费记录");
                // The prefix of the column 7 and 8 headers is 影楼 for 工作室 users and 修图师 for
                // everyone else. It reads the global customer info, not the CustomerInfo copy.
                string transType = GlobalContext.Current.CustomerInfo.UserType == UserType.工作室 ? "影楼" : "修图师";
                sheet1.Cells[1, 1].Value = "流水号";
                sheet1.Cells[1, 2].Value = "业务类型";
                sheet1.Cells[1, 3].Value = "时间";
                sheet1.Cells[1, 4].Value = "订单编号";
                sheet1.Cells[1, 5].Value = "订单名称";
                sheet1.Cells[1, 6].Value = "订单状态";
                sheet1.Cells[1, 7].Value = transType + "云鲤号";
                sheet1.Cells[1, 8].Value = transType + "名称";
                sheet1.Cells[1, 9].Value = "支出/收入";
                sheet1.Cells[1, 10].Value = "交易方式";
                sheet1.Cells[1, 11].Value = "金额 (元)";
                // EPPlus cells are 1-based and row 1 holds the headers, so record i goes to row i
                // + 2. For example, the first record goes to row 2.
                for (int i = 0; i < dataStream.Count; i++)
                {
                    sheet1.Cells[i + 2, 1].Value = dataStream[i].FlowNumber;
                    sheet1.Cells[i + 2, 2].Value = dataStream[i].BusinessTypeText;
                    sheet1.Cells[i + 2, 3].Value = dataStream[i].CreationTimeString;
                    sheet1.Cells[i + 2, 4].Value = dataStream[i].OrderNumber;
                    sheet1.Cells[i + 2, 5].Value = dataStream[i].OrderName;
                    sheet1.Cells[i + 2, 6].Value = dataStream[i].OrderStatus;
                    sheet1.Cells[i + 2, 7].Value = dataStream[i].TargetCustomerNumber;
                    sheet1.Cells[i + 2, 8].Value = dataStream[i].TargetCustomerName;
                    // TypeId 1 is written as 收入 and every other value as 支出.
                    sheet1.Cells[i + 2, 9].Value = dataStream[i].TypeId == 1 ? "收入" : "支出";
                    sheet1.Cells[i + 2, 10].Value = dataStream[i].TransactionType;
                    sheet1.Cells[i + 2, 11].Value = dataStream[i].Amount;
                }
                sheet1.Cells.AutoFitColumns(0);
                // Months below 10 get a leading zero, so 3 becomes "03". Days are written without
                // padding, so day 5 stays "5".
                string month1 = StartDate.Month < 10 ? "0" + StartDate.Month.ToString() : StartDate.Month.ToString();
                string month2 = EndDate.Month < 10 ? "0" + EndDate.Month.ToString() : EndDate.Month.ToString();
                string fileName = StartDate.Year.ToString() + month1 + StartDate.Day.ToString() + @"-" +
                 EndDate.Year.ToString() + month2 + EndDate.Day.ToString() + @"-finance.xlsx";
                // Set before the save, so the name is already there when the continuation runs,
                // even if SaveAs throws.
                ExcelFileName = fileName;

                string fullPath = OutputDir.FullName + Path.DirectorySeparatorChar + fileName;
                FileInfo fi = new FileInfo(fullPath);
                // An existing file of the same name, such as one from an earlier export over the
                // same range, is deleted and replaced.
                if (fi.Exists)
                {
                    fi.Delete();
                }
                pkg.SaveAs(fi);
            }
        }
    }
}
