/*
 * A studio search page: two list boxes (price ranges and photo types), a paging control, a search
 * box and a search button all lead to SearchStudio. SearchStudio queries PhotoStudioService on a
 * worker task and posts the results back to the UI thread, where showProducts rebuilds the product
 * panel. Photo types are fetched in the background when the page loads, and an "all types" entry
 * is put first. A search runs only once both a price range and a photo type are selected. Typing
 * in the search box starts a search after a 3-second pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using Vallevik.Services;
using Vallevik.Model;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Threading;
using Vallevik.CalbeFen;
using Vallevik.Model.Api_Entites;

namespace Vallevik.View
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : Page
    {
        /// <summary>
        /// Set from the photo type list box. An Id of 0 is the "全部类型" entry, which sends no type
        /// filter.
        /// </summary>
        public PhotoType selectPhotoType;
        /// <summary>
        /// Set from the price list box. Its A and B values become the two price bounds of the
        /// search.
        /// </summary>
        private PriceListItem selectedPrice;


        /// <summary>
        /// Created on the first keystroke. SearchStudio also stops it, so a pending auto-search
        /// does not repeat a search that has just run.
        /// </summary>
        private System.Windows.Forms.Timer searchTimerOnTextChange;

        /// <summary>
        /// The last key that the timer searched for. Only the timer tick updates it, so a tick with
        /// an unchanged key does nothing.
        /// </summary>
        private string preAutoSearchKey;

        public MainPage()
        {
            InitializeComponent();
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The first entry has both bounds null, so no price filter applies, and the last entry
            // has only A. For example, "3-5" sends A = 3 and B = 5.
            PriceList = new ObservableCollection<PriceListItem>()
                {
                    new PriceListItem(){A = null,B = null,Label = "全部"},
                    new PriceListItem(){A = 0,B = 3, Label = "<3"},
                    new PriceListItem(){A = 3,B = 5, Label = "3-5"},
                    new PriceListItem(){A = 5,B = 8, Label = "5-8"},
                    new PriceListItem(){A = 8,B = 20,Label = "8-20"},
                    new PriceListItem(){A = 20,B = null, Label = ">20"},
                };

            listboxPrice.ItemsSource = PriceList;
            // Makes "全部" the default price range. Results still wait until a photo type is also
            // selected.
            listboxPrice.SelectedItem = PriceList[0];

            // Created empty here so the task in getPhotoTypes can add the fetched types to it
            // later.
            PhotoTypeList = new ObservableCollection<PhotoType>();

            getPhotoTypes();


        }

        private void BtnOrder_Click(object sender, RoutedEventArgs e)
        {
            GlobalCommand.OpenFavouriteWindow();
        }

        public IList<PhotoType> PhotoTypeList { get; set; }

        public IList<PriceListItem> PriceList { get; set; }


        /// <summary>
        /// 添加摄影类型
        /// </summary>
        private void getPhotoTypes()
        {
            // Runs off the UI thread. If the call fails or returns nothing, the list box gets no
            // items and selectPhotoType stays null, so SearchStudio keeps returning early.
            Task.Factory.StartNew(() =>
            {
                var photoTypeResponse
                   = SystemConfigService.GetPhotoType(GlobalContext.Current.BasicParam);
                if (photoTypeResponse.Success
                    && photoTypeResponse.Result != null
                    && photoTypeResponse.Result.Count() > 0)
                {
                    // The collection and the list box belong to the UI thread, so the fetched
                    // items are added through the dispatcher.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        foreach (var photoType in photoTypeResponse.Result)
                        {
                            PhotoTypeList.Add(photoType);
                        }

                        // Placed at index 0, ahead of the fetched types. Its Id of 0 is what
                        // SearchStudio reads as "no type filter".
                        PhotoTypeList.Insert(0,
                            new PhotoType() { Id = 0, Name = "全部类型", IsSelected = true });

                        listboxPhotoTypeList.ItemsSource = PhotoTypeList;
                        // Selecting this entry raises SelectionChanged, which runs the first
                        // search with a photo type set.
                        listboxPhotoTypeList.SelectedItem = PhotoTypeList[0];
                    }));

                }
            });
        }


        /// <summary>
        /// Goes up by one on each SearchStudio call. Every task keeps its own number and compares
        /// it when it answers.
        /// </summary>
        private int searchCount;

        /// <summary>
        /// Pass true for new criteria, which go back to page 1, and false when only the page
        /// changes.
        /// </summary>
        private void SearchStudio(bool resetPageIndex = true)
        {
            // Stops the pending text-change timer so a search already queued by typing does not
            // run again after this one.
            if (searchTimerOnTextChange != null)
            {
                searchTimerOnTextChange.Stop();
            }

            // Both selections are needed. Until then the method returns before the progress
            // indicator starts.
            if (selectPhotoType == null || selectedPrice == null)
            {
                return;
            }

            if (resetPageIndex)
            {
                pageControl.PageIndex = 1;
            }

            // The page index and key are read on the UI thread before the task starts, because the
            // task must not touch controls.
            var pindex = pageControl.PageIndex;
            var key = txtSearchKey.Text.Trim();
            // Only the newest search may fill the page: an older one that answers later is dropped.
            var search = ++searchCount;
            waitProgress.Play = true;

            Task.Factory.StartNew(() =>
            {
                // The "全部类型" entry (Id 0) stays null, so no type filter is sent.
                int? photoType = null;
                if (selectPhotoType.Id != 0)
                {
                    photoType = selectPhotoType.Id;
                }

                // The pager counts from 1 and the service from 0, so page 1 is sent as 0.
                var response
                    = PhotoStudioService.GetStudioByMainPage(selectedPrice.A, selectedPrice.B, key, photoType, pindex - 1, GlobalContext.Current.BasicParam);

                if (response.Success && response.Result != null)
                {

                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (search != searchCount)
                        {
                            return;
                        }
                        // Page size and total count come from the server's reply, so the pager's
                        // page count follows the server.
                        pageControl.PageSize = response.Result.MaxResultCount;
                        pageControl.RecordCount = response.Result.TotalCount;

                        showProducts(response.Result.Items);
                        waitProgress.Play = false;
                    }));
                }
                else
                {

                    // A failed call, or one with no result, shows an empty list: the record count
                    // goes to 0 and the no-data panel appears.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (search != searchCount)
                        {
                            return;
                        }
                        pageControl.RecordCount = 0;
                            showProducts(new List<StudioSearchResultItem>());


                        waitProgress.Play = false;
                    }));
                }
            });
        }

        private void ListboxPhotoTypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectPhotoType = (PhotoType)listboxPhotoTypeList.SelectedItem;
            SearchStudio();
        }

        private void ListboxPrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedPrice = (PriceListItem)listboxPrice.SelectedItem;
            SearchStudio();
        }

        /// <summary>
        /// Replaces every item in the panel with one ProductViewItem per result, then scrolls back
        /// to the top.
        /// </summary>
        private void showProducts(IList<StudioSearchResultItem> data)
        {
            productPanel.Children.Clear();
            productScrollView.ScrollToTop();


            foreach (var p in data)
            {
                ProductViewItem productView = new ProductViewItem(p);
                productPanel.Children.Add(productView);
            }

            // 如果没有数据，则显示没有图片的界面
            nodataPanel.Visibility = (data.Count == 0) ? Visibility.Visible : Visibility.Collapsed;

        }


        private void PageControl_OnPageIndexChanged(object sender, RoutedEventArgs e)
        {
            SearchStudio(false);
        }

        /// <summary>
        /// Debounces typing: every keystroke restarts the 3000 ms timer, so the tick fires 3
        /// seconds after the last keystroke.
        /// </summary>
        private void SJTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (searchTimerOnTextChange == null)
            {
                searchTimerOnTextChange = new System.Windows.Forms.Timer();
                searchTimerOnTextChange.Interval = 3000;

                searchTimerOnTextChange.Tick += SearchTimerOnTextChange_Tick;
            }

            searchTimerOnTextChange.Stop();
            searchTimerOnTextChange.Start();
        }

        /// <summary>
        /// Searches only when the trimmed key differs from the last auto-searched key, then stops
        /// the timer so it fires only once.
        /// </summary>
        private void SearchTimerOnTextChange_Tick(object sender, EventArgs e)
        {
            var currentKey = txtSearchKey.Text.Trim();
            if (preAutoSearchKey != currentKey)
            {
                preAutoSearchKey = currentKey;
                SearchStudio();
            }

            searchTimerOnTextChange.Stop();
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchStudio();
        }
    }

    /// <summary>
    /// A and B are passed, in that order, as the two price arguments of GetStudioByMainPage. The
    /// labels show A as the lower bound and B as the upper, and null leaves that side open.
    /// </summary>
    public class PriceListItem
    {
        public int? A { get; set; }
        public int? B { get; set; }
        public string Label { get; set; }
    }
}
