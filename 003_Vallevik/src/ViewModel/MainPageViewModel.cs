/*
 * Backs a studio search page. Keyword, price range, photo type and page index feed SearchStudio,
 * which queries PhotoStudioService on a worker thread and refills StudioList on the UI dispatcher.
 * Keyword and price edits go through DelayTrigger objects, while photo-type and page changes
 * search at once. The constructor loads photo types in the background and puts an entry with Id 0
 * at the front. Selecting that entry starts the first search, because SearchStudio does nothing
 * while no type is chosen. A counter lets only the latest search write its results.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Vallevik.Component;
using Vallevik.Helper;
using Vallevik.Model;
using Vallevik.Model.Api_Entites;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows;
using Vallevik.Services;

namespace Vallevik.ViewModel
{
	public class MainPageViewModel : BaseViewModel
	{
		/// <summary>
		/// Price setters check this flag so the constructor can set defaults without queuing a
		/// search.
		/// </summary>
		private bool canRespond = true;
		#region constructor

		public MainPageViewModel()
		{
			// Page changes keep the chosen PageIndex by passing false; every other search path
			// resets to page 1.
			OnPageIndexChangedCommand = new RelayCommand<PageArgs>((PageArgs p) =>
			{
				SearchStudio(false);
			}, false);
			this.PhotoTypeList = new ObservableCollection<PhotoType>();
			this.StudioList = new ObservableCollection<StudioSearchResultItem>();

			//响应关键字
			keyDelayTrigger = new DelayTrigger(500)
			{
				OnExecute = new Action<string>(k =>
				{
					SearchStudio(true);
				})
			};
			//响应价格
			priceDelayTrigger = new DelayTrigger(500)
			{
				OnExecute = new Action<string>(k =>
				{
					SearchStudio(true);
				})
			};
			// With canRespond off, the default MinPrice 1 and MaxPrice 16 don't reach
			// priceDelayTrigger; PageIndex does not check the flag.
			canRespond = false;
			PageIndex = 1;
			MinPrice = 1;
			// 16 is treated as no upper limit: SearchStudio sends null for it.
			MaxPrice = 16;
			canRespond = true;
			Task.Factory.StartNew(() =>
			{
				//获取可摄影类型
				var photoTypeResponse = SystemConfigService.GetPhotoType(GlobalContext.Current.BasicParam);
				// On failure or an empty list nothing is added, SelectPhotoType stays null, and
				// SearchStudio returns early on every call.
				if (photoTypeResponse.Success && photoTypeResponse.Result != null && photoTypeResponse.Result.Count() > 0)
				{
					// The list is bound to the view, so it is filled on the dispatcher.
					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						foreach (var item in photoTypeResponse.Result)
						{
							PhotoTypeList.Add(item);
						}
						// The Id 0 entry goes in front of the fetched types, and selecting it runs
						// the first search through the SelectPhotoType setter.
						PhotoTypeList.Insert(0, new PhotoType { Id = 0, Name = "全部类型" });
						SelectPhotoType = PhotoTypeList[0];
					}));
				}
			});
		}
		#endregion

		public ICommand OnPageIndexChangedCommand { get; set; }

		private string searchKey;
		public string SearchKey
		{
			get
			{
				return searchKey;
			}
			set
			{
				if (searchKey == value)
				{
					return;
				}
				searchKey = value;
				RaisePropertyChanged("SearchKey");
				// The new text is handed to keyDelayTrigger, but its OnExecute ignores that
				// argument and searches with the current properties.
				keyDelayTrigger.SetKey(SearchKey);
			}
		}


		private int minPrice;
		public int MinPrice
		{
			get
			{
				return minPrice;
			}
			set
			{
				if (minPrice == value)
				{
					return;
				}
				minPrice = value;
				RaisePropertyChanged("MinPrice");
				if (canRespond)
					priceDelayTrigger.SetKey(MinPrice.ToString());
			}
		}

		private int maxPrice;
		public int MaxPrice
		{
			get
			{
				return maxPrice;
			}
			set
			{
				if (maxPrice == value)
				{
					return;
				}
				maxPrice = value;
				RaisePropertyChanged("MaxPrice");
				if (canRespond)
					priceDelayTrigger.SetKey(MaxPrice.ToString());
			}
		}
		private PhotoType selectPhotoType;

		public PhotoType SelectPhotoType
		{
			get { return selectPhotoType; }
			set
			{
				// A null value is rejected, so clearing a bound selection keeps the last type and
				// starts no search.
				if (selectPhotoType == value || value == null) { return; }
				selectPhotoType = value; RaisePropertyChanged("SelectPhotoType");
				SearchStudio();
			}
		}


		public IList<PhotoType> PhotoTypeList { get; set; }


		private bool isSearching;

		public bool IsSearching
		{
			get { return isSearching; }
			set { isSearching = value; RaisePropertyChanged("IsSearching"); }
		}

		private int pageIndex;
		public int PageIndex
		{
			get
			{
				return pageIndex;
			}
			set
			{
				pageIndex = value;
				RaisePropertyChanged("PageIndex");
			}
		}

		private int pageSize;
		public int PageSize
		{
			get { return pageSize; }
			set
			{
				pageSize = value;
				RaisePropertyChanged("PageSize");
			}
		}

		private int recordCount;
		public int RecordCount
		{
			get
			{
				return recordCount;
			}
			set
			{
				recordCount = value;
				RaisePropertyChanged("RecordCount");
			}
		}
		public IList<StudioSearchResultItem> StudioList { get; set; }
		private DelayTrigger keyDelayTrigger;
		private DelayTrigger priceDelayTrigger;
		/// <summary>
		/// Bumped by each SearchStudio call; a task compares its own number against it after the
		/// request returns.
		/// </summary>
		private int searchCount;
		private void SearchStudio(bool resetPageIndex = true)
		{
			// Nothing is searched until the photo types have loaded and one is selected.
			if (SelectPhotoType == null)
				return;
			IsSearching = true;
			if (resetPageIndex)
			{
				this.PageIndex = 1;
			}
			// Only the newest search may fill the list and clear IsSearching.
			var search = ++searchCount;
			Task.Factory.StartNew(() =>
			{
				// Filters are read after this pause, so the request uses the values current at
				// that moment.
				Thread.Sleep(300);
				int? maxPrice = null;
				int? photoTypeId = null;
				// For example, MaxPrice 16 sends null and MaxPrice 8 sends 8; a type with Id 0
				// likewise sends a null type id.
				if (MaxPrice != 16)
				{
					maxPrice = this.MaxPrice;
				}
				if (SelectPhotoType.Id != 0)
				{
					photoTypeId = SelectPhotoType.Id;
				}
				//获取工作室
				var response = Services.PhotoStudioService.GetStudioByMainPage(this.MinPrice, maxPrice, this.SearchKey, photoTypeId, this.PageIndex - 1, GlobalContext.Current.BasicParam);
				// For example, if search 3 returns after search 4 has started, 3 differs from 4
				// and search 3 returns here without touching IsSearching or the list.
				if (search != searchCount)
				{
					return;
				}
				IsSearching = false;
				if (response.Success && response.Result != null)
				{
					// Page size and total count come from the response; they are set from the
					// worker thread and only the list changes are dispatched.
					this.PageSize = response.Result.MaxResultCount;
					this.RecordCount = response.Result.TotalCount;


					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						this.StudioList.Clear();
						foreach (var item in response.Result.Items)
						{
							this.StudioList.Add(item);
						}
					}));
				}
				else
				{
					// A failed or empty response clears both the count and the list, so stale
					// results are not left on screen.
					this.RecordCount = 0;
					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						this.StudioList.Clear();
					}));
				}
			});
		}
	}
}
