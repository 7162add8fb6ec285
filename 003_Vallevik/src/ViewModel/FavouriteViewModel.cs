/*
 * Shows the customer's favourite studios and removes one after the user confirms. loadFavourites
 * clears StudioList, fetches on a background task and adds the results through the UI dispatcher,
 * keeping IsSearching true while the request runs. unFavourite asks for confirmation, sends the
 * removal on a background task, and then, on the UI thread, either reloads the whole list or shows
 * the error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;
using System.Windows;
using System.Collections.ObjectModel;
using Vallevik.Model;
using Vallevik.Services;
using Vallevik.View;

namespace Vallevik.ViewModel
{
    public class FavouriteViewModel : BaseViewModel
    {
        private int pageIndex;
        private bool isSearching = false;
         
        
        public FavouriteViewModel()
        {
            StudioList = new ObservableCollection<Studio>();
            UnFavouriteCommand = new RelayCommand<Studio>(unFavourite);
        }

        protected override void Load()
        {
            base.Load();
            loadFavourites();
        }

        public ICommand UnFavouriteCommand { get; set; }
        public bool IsSearching
        {
            get { return isSearching; }
            set
            {
                isSearching = value;
                RaisePropertyChanged("IsSearching");
            }
        }

        /// <summary>
        /// Holds the ObservableCollection made in the constructor. Items are added only through the
        /// dispatcher, so the bound view sees every change on the UI thread.
        /// </summary>
        public IList<Studio> StudioList { get; set; }

        private void loadFavourites()
        {
            IsSearching = true;
            StudioList.Clear();
            Task.Factory.StartNew(() =>
            {
                ApiResponse<RecommendStudio> response = PhotoStudioService.GetFavoriteStudio(0, 0, GlobalContext.Current.BasicParam);
                // Cleared on the pool thread before the items reach the list. On failure the list
                // stays empty and no error is shown.
                IsSearching = false;
                if (response.Success)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            foreach (var item in response.Result.Items)
                            {
                                StudioList.Add(item);
                            }
                        }));
                }
            });
        }

        private void unFavourite(Studio studio)
        {
            var dlgResult = Vallevik.CalbeFen.TJMessageBox.ShowConfirm(FavouriteWindow.Current,
                    "提示",
                    "确定要取消收藏吗？");
            // A dialog closed without a choice (null) or answered no (false) stops here with no
            // request sent.
            if (!dlgResult.HasValue || dlgResult.Value == false)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                ApiResponse response = PhotoStudioService.RemoveStudio(studio.Id, GlobalContext.Current.BasicParam);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (response.Success)
                        {
                            // Success reloads the list from the server rather than removing the
                            // one studio locally. It runs on the UI thread, where the Clear inside
                            // it is safe for the bound list.
                            loadFavourites();
                        }
                        else
                        {
                            Vallevik.CalbeFen.TJMessageBox.Show(FavouriteWindow.Current,
                                "提示",
                                response.Error.Message);
                        }
                    }));
            });
        }
    }
}
