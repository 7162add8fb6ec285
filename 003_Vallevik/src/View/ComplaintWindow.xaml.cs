/*
 * A modal dialog that collects a complaint about one order: a reason, a hoped-for outcome,
 * optional extra text and, for one outcome, a refund amount. The static Show opens it and returns
 * a ComplaintInfo only when the user confirms, otherwise null. On load, a background task fetches
 * the reason and outcome lists, then the UI thread fills the bound collections and prefills the
 * refund cap. The two selection handlers show or hide the extra inputs, and the OK handler checks
 * the same Ids before building the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Vallevik.CalbeFen;
using Vallevik.Component;
using Vallevik.Model;
using Vallevik.Model.Api_Entites;
using Vallevik.Services;
using System.Threading.Tasks;

namespace Vallevik.View
{
    /// <summary> 投诉窗口 </summary>
    public partial class ComplaintWindow : BaseWindow
    {
        public ComplaintWindow()
        {
            InitializeComponent();
            // The window is its own binding source, so the XAML can reach ReasonList and HopeList.
            this.DataContext = this;

            // Observable collections let the combo boxes pick up items added after the
            // asynchronous load finishes.
            this.ReasonList = new System.Collections.ObjectModel.ObservableCollection<ObjectModel>();
            this.HopeList = new System.Collections.ObjectModel.ObservableCollection<ObjectModel>();

            this.Loaded += ComplaintWindow_Loaded;
            this.Unloaded += ComplaintWindow_Unloaded;
        }

        string orderGuid = null;
        double maxRefoundMoney = 0;
        ComplaintInfo complaintInfo = null;

        public IList<ObjectModel> ReasonList { get; set; }

        public IList<ObjectModel> HopeList { get; set; }

        /// <summary>
        /// The maxRefoundMoney passed here is only a starting value; the load handler replaces it
        /// with the server's figure.
        /// </summary>
        public static ComplaintInfo Show(string orderGuid, double maxRefoundMoney)
        {
            ComplaintWindow window = new ComplaintWindow()
            {
                orderGuid = orderGuid,
                maxRefoundMoney = maxRefoundMoney
            };
            // ShowDialog blocks until the window closes; it returns true only when btn_ok_Click
            // finishes with Close(true).
            bool? result = window.ShowDialog();
            if (result == true)
                return window.complaintInfo;
            return null;
        }

        void ComplaintWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // The lists are set to null here, and the load callback checks for that so it does not
            // fill a closed window.
            complaintInfo = null;
            ReasonList.Clear();
            ReasonList = null;
            HopeList.Clear();
            HopeList = null;
            txtReason.Text = string.Empty;
            txt_backPrice.Text = string.Empty;
        }

        void ComplaintWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // 获取投诉数据字典
            Task.Factory.StartNew<ApiResponse<ComplaintBaseDataResponse>>(() =>
            {
                // The service call runs on a worker thread so the dialog stays responsive while it
                // waits.
                return OrderService.GetComplaintBaseDataList(this.orderGuid, GlobalContext.Current.BasicParam);
            }).ContinueWith(r =>
            {
                ApiResponse<ComplaintBaseDataResponse> response = r.Result;
                if (!response.Success)
                {
                    // The continuation runs off the UI thread, so the message box and every
                    // control update go through the Dispatcher.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        TJMessageBox.Show(this, "提示", response.Error.Message);
                    }));
                    return;
                }

                this.Dispatcher.BeginInvoke(new Action(() => {
                    // Closed before the answer came: Unloaded has dropped the lists.
                    if (this.ReasonList == null)
                    {
                        return;
                    }
                    // 投诉原因
                    if (response.Result.Reasons != null && response.Result.Reasons.Count() > 0)
                    {
                        foreach (var item in response.Result.Reasons)
                        {
                            this.ReasonList.Add(item);
                        }
                    }

                    // 期望处理结果
                    if (response.Result.Hopes != null && response.Result.Hopes.Count() > 0)
                    {
                        foreach (var item in response.Result.Hopes)
                        {
                            this.HopeList.Add(item);
                        }
                    }

                    // Cut to two decimals, not rounded, so the prefilled amount never exceeds the
                    // maximum: 12.345 shows as 12.34 and 12.0 as 12.
                    txt_backPrice.Text = (Math.Floor((decimal)response.Result.MaxRefoundMoney * 100) / 100).ToString("0.##") ;
                    // This replaces the cap that Show received, so the OK check compares against
                    // the server's value.
                    maxRefoundMoney = response.Result.MaxRefoundMoney;
                    lblMaxRefMoney.Text = $"扣除服务费，最大退款金额为：{response.Result.MaxRefoundMoney.ToString("0.##")}";
                }));
            });

        }

        void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // 投诉原因
            ObjectModel p1 = this.cbx_reason.SelectedItem as ObjectModel;

            // 期望处理结果
            ObjectModel p2 = this.cbx_hope.SelectedItem as ObjectModel;
            // Reason Id 7 needs the free-text box filled; p1 is tested for null first so the Id
            // access cannot throw.
            if (p1 != null && p1.Id == 7 && string.IsNullOrEmpty(txtReason.Text))
            {
                TJMessageBox.Show(this, "提示", "请填写投诉原因");
                return;
            }
            if (p1 == null)
            {
                TJMessageBox.Show(this, "提示", "缺少投诉原因");
                return;
            }

            // Stays 0 unless outcome Id 20 is chosen and a valid amount parses, so other outcomes
            // submit a refund of 0.
            double backMoney = 0;
            if (p2 != null && p2.Id == 20)
            {
                // 退款金额
                if (string.IsNullOrEmpty(txt_backPrice.Text))
                {
                    TJMessageBox.Show(this, "提示", "请填写退款金额");
                    return;
                }
                if (double.TryParse(txt_backPrice.Text, out backMoney))
                {
                    // With a cap of 12.34, an entry of 12.35 is refused and 12.34 is accepted.
                    if (backMoney > maxRefoundMoney)
                    {
                        TJMessageBox.Show(this, "提示", $"扣除服务费，最大退款金额为：{maxRefoundMoney}");
                        return;
                    }
                }
                else
                {
                    TJMessageBox.Show(this, "提示", "退款金额不正确");
                    return;
                }
            }
            else if (p2 == null)
            {
                TJMessageBox.Show(this, "提示", "缺少期望处理结果");
                return;
            }


            // This point is reached only with both p1 and p2 non-null, because every failed check
            // returns early.
            complaintInfo = new ComplaintInfo()
            {
                additionReason = txtReason.Text,
                hopeId = p2.Id,
                hopeRefundAmount = backMoney,
                orderId = orderGuid.ToString(),
                reasonId = p1.Id
            };
            Close(true);
        }

        /// <summary>
        /// Sets DialogResult before closing, so Show can tell a confirmed close from a cancel.
        /// </summary>
        void Close(bool dialogResult)
        {
            this.DialogResult = dialogResult;
            this.Close();
        }

        private void cbx_reason_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any change of reason clears the extra text, so text typed for Id 7 is not sent with
            // another reason.
            txtReason.Text = string.Empty;
            if (cbx_reason.SelectedItem == null)
            {
                this.Height = 250;
                txtReason.Visibility = txtXZ.Visibility = Visibility.Hidden;
                return;
            }

            if ((cbx_reason.SelectedItem as ObjectModel).Id == 7)
            {
                // The window grows from 250 to 375 to make room for the free-text box that only
                // reason Id 7 shows.
                this.Height = 375;
                txtReason.Visibility = txtXZ.Visibility = Visibility.Visible;
            }
            else
            {
                this.Height = 250;
                txtReason.Visibility = txtXZ.Visibility = Visibility.Hidden;
            }
        }

        private void cbx_hope_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both refund controls are hidden first and shown again only for outcome Id 20, the
            // only case in which btn_ok_Click reads the amount.
            txt_backPrice.Visibility = lblMaxRefMoney.Visibility = Visibility.Hidden;
            if (cbx_hope.SelectedItem == null)
            {
                return;
            }

            if ((cbx_hope.SelectedItem as ObjectModel).Id == 20)
            {
                txt_backPrice.Visibility = lblMaxRefMoney.Visibility = Visibility.Visible;
            }
        }
    }
}
