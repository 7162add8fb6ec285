/*
 * Runs a three-step order wizard and its submission. Step 1 checks the files in Folder. Step 2
 * collects the order's requirements. Step 3 prices the order and asks the server for a finish
 * time. Init loads the lookup lists from SystemConfigService on background tasks, adds them to the
 * bound lists on the dispatcher, then applies default selections; if SetRefuseOrder was called
 * first, those defaults are copied from the returned order instead. Setting PhotoCount or
 * PhotoSinglePrice recalculates PhotoTotalPrice and then BudgetPrice. Reference-photo uploads are
 * tracked in ckpUploadFlag, and checkInput blocks while any upload is pending. CreateTask posts
 * the order, starts the file upload job for new orders, and resets the view model through Clear.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Vallevik.Core;
using Vallevik.Helper;
using Vallevik.Model;
using Vallevik.Model.Api_Entites;
using Vallevik.Services;
using Vallevik.Storage;
using Vallevik.CalbeFen;

namespace Vallevik.ViewModel
{
    public class CreateOrderViewModel : BaseViewModel
    {
        /// <summary>
        /// Builds every command and creates each bound collection once. Init only fetches into a
        /// list while it is empty, so later loads reuse the cached items and only reapply the
        /// selections.
        /// </summary>
        public CreateOrderViewModel()
        {
            // Like every StepIndex assignment, this also sends a changeHeight message, here with
            // height 500.
            StepIndex = 1;
            StudioPanelIndex = 1;
            // SearchRecommendStudio turns the page number into a skip count with this size; for
            // example, page 3 skips (3 - 1) * 6 = 12 studios.
            StudioPageSize = 6;

            // The back command never goes below step 1; moving forward goes through nextStep,
            // which validates first.
            LastStepCommand = new RelayCommand(() =>
            {
                if (StepIndex > 1)
                {
                    StepIndex--;
                }
            });
            NextStepCommand = new RelayCommand(nextStep);
            CloseCommand = new RelayCommand(() =>
            {
                // The confirm result is a nullable bool, so only an explicit true cancels; closing
                // the dialog any other way keeps the wizard open.
                var r = TJMessageBox.ShowConfirm(View.CreateOrder.Current, "提示", "您确认要取消派单吗？");
                if (r == true)
                {
                    Clear();
                    Messenger.Default.Send(string.Empty, "closeCreateOrder");
                }
            });
            CancelOrderCommand = new RelayCommand(CancelOrder);
            AddDesignCommand = new RelayCommand<DesignRequire>(AddDesign);
            DeleteDesignCommand = new RelayCommand<DesignRequire>(DeleteDesign);
            SelectedCKPCommand = new RelayCommand<PhotoRequireInfo>(SelectedCKP);
            DeleteCKPCommand = new RelayCommand<PhotoDto>(DeleteCKP);
            // Only panel 2 reloads the favourites from the server; any other index just switches
            // panels.
            SelectStudioIndexCommand = new RelayCommand<int>(i =>
            {
                StudioPanelIndex = i;
                if (i == 2) { GetFavoriteStudio(); }
            });
            // The name stored here is shown in the confirmation window and the id is sent as
            // studioId when the order is created.
            SelectStudioCommand = new RelayCommand<Studio>(s =>
            {
                StudioId = s.Id;
                StudioName = s.Name;
            });
            // ContinueWith runs once the request task finishes, whatever its outcome, so the
            // favourite list is reloaded after both collecting and removing.
            CollectStudioCommand = new RelayCommand<Studio>(s => Task.Factory.StartNew(() => PhotoStudioService.CollectStudio(s.Id, GlobalContext.Current.BasicParam)).ContinueWith(r => GetFavoriteStudio()));
            RemoveStudioCommand = new RelayCommand<Studio>(s => Task.Factory.StartNew(() => PhotoStudioService.RemoveStudio(s.Id, GlobalContext.Current.BasicParam)).ContinueWith(r => GetFavoriteStudio()));
            SearchStudioCommand = new RelayCommand(SearchStudio);
            OnRecommendStudioIndexChangedCommand = new RelayCommand(SearchRecommendStudio);
            // A null studio is turned into a null info object, which OpenStudio ignores.
            OpenStudioCommand = new RelayCommand<Studio>(s => OpenStudio(s == null ? null : new StudioSimpleInfo { Id = s.Id, Name = s.Name }));
            ClearDemoPhotoCommand = new RelayCommand<PhotoDto>(ClearDemoPhoto);
            CreateTaskCommand = new RelayCommand(CreateTask);

            PhotoTypeList = new System.Collections.ObjectModel.ObservableCollection<PhotoType>();
            ProcessRequireList = new System.Collections.ObjectModel.ObservableCollection<CreateOrderRequire>();
            PhotoRequireCatalogList = new System.Collections.ObjectModel.ObservableCollection<PhotoRequireCatalog>();
            DesignRequireList = new System.Collections.ObjectModel.ObservableCollection<DesignRequire>();
            DesignRequireInfoList = new System.Collections.ObjectModel.ObservableCollection<DesignRequire>();
            RecommendStudioList = new System.Collections.ObjectModel.ObservableCollection<Studio>();
            FavoriteStudioList = new System.Collections.ObjectModel.ObservableCollection<Studio>();
            TimeRequireList = new System.Collections.ObjectModel.ObservableCollection<TimeRequire>();
            this.uploadQueue = new QueueAsyncWorker(5);
            this.fileKeys = new List<string>();
        }

        public System.Windows.Input.ICommand LastStepCommand { get; set; }
        public System.Windows.Input.ICommand NextStepCommand { get; set; }
        public System.Windows.Input.ICommand CloseCommand { get; set; }
        public System.Windows.Input.ICommand CancelOrderCommand { get; set; }
        public System.Windows.Input.ICommand AddDesignCommand { get; set; }
        public System.Windows.Input.ICommand DeleteDesignCommand { get; set; }

        /// <summary>
        /// Each press validates the current step, advances at most to step 3, then prepares the
        /// step just entered. At step 3 the index stays at 3 but the step-3 block runs again, so
        /// pressing Next there recalculates the price and finish time.
        /// </summary>
        private void nextStep()
        {
            if (StepIndex == 1)
            {
                var files = Folder.GetAllFiles();
                // Both counts start as the real number of files. PhotoCount is the editable value
                // and FileCount is kept for comparison in checkInput. The PhotoCount setter also
                // reprices the photos.
                PhotoCount = FileCount = files.Count;
                if (files.Count == 0)
                {
                    TJMessageBox.Show(View.CreateOrder.Current, "提示", "请选择要处理的图片");
                    return;
                }
                // A trial order with, for example, 4 files is stopped here while still on step 1.
                if (isTry && files.Count > 3)
                {
                    TJMessageBox.Show(View.CreateOrder.Current, "提示", "试修片不能超过3张");
                    return;
                }
            }
            // Step 2's form is validated before leaving it, so a non-trial order cannot reach step
            // 3 with invalid input.
            if (StepIndex == 2 && !checkInput())
            {
                return;
            }
            if (StepIndex < 3)
            {
                StepIndex++;
            }
            if (StepIndex == 2)
            {
                // With no subfolder the name starts empty, and checkInput will reject it until the
                // user types one.
                OrderName = Folder.Folders.Count > 0 ? Folder.Folders[0].Name : string.Empty;
                PhotoCount = FileCount;
            }
            if (StepIndex == 3)
            {
                // SelectDefaultTimeRequire leaves one item selected, and the time items' selection
                // handler keeps the price and finish time in line with later changes.
                var timeRequire = TimeRequireList.FirstOrDefault(t => t.IsSelected);
                CalculationPrice(timeRequire);
                refreshBackTime(timeRequire.Id);
            }
        }

        private int stepIndex;
        /// <summary>
        /// Each step tells the view what window height to use: 630 for step 2, 450 for step 3, and
        /// 500 for step 1 or any other value. The message is sent on every assignment, even if the
        /// value is unchanged.
        /// </summary>
        public int StepIndex
        {
            get { return stepIndex; }
            set
            {
                this.stepIndex = value;
                this.RaisePropertyChanged("StepIndex");
                var height = 500d;
                if (this.stepIndex == 2)
                {
                    height = 630;
                }
                else if (this.stepIndex == 3)
                {
                    height = 450;
                }
                Messenger.Default.Send(height, "changeHeight");

            }
        }

        private int fileCount;
        public int FileCount
        {
            get { return fileCount; }
            set
            {
                this.fileCount = value;
                this.RaisePropertyChanged("FileCount");
            }
        }

        private int photoCount;
        /// <summary>
        /// Setting the count reprices the photos. For example, 10 photos at a single price of 2.5
        /// give a PhotoTotalPrice of 25, and that setter then recalculates BudgetPrice.
        /// </summary>
        public int PhotoCount
        {
            get { return photoCount; }
            set
            {
                this.photoCount = value;
                this.RaisePropertyChanged("PhotoCount");
                PhotoTotalPrice = value * PhotoSinglePrice;
            }
        }

        private double budgetPrice;
        public double BudgetPrice
        {
            get { return budgetPrice; }
            set
            {
                this.budgetPrice = value;
                this.RaisePropertyChanged("BudgetPrice");
            }
        }

        private string studioName;
        public string StudioName
        {
            get { return this.studioName; }
            set
            {
                this.studioName = value;
                this.RaisePropertyChanged("StudioName");
            }
        }

        private QueueAsyncWorker uploadQueue;

        private bool isExecuting;
        public bool IsExecuting
        {
            get { return this.isExecuting; }
            set
            {
                this.isExecuting = value;
                this.RaisePropertyChanged("IsExecuting");
            }
        }

        private string waitText;
        public string WaitText
        {
            get { return this.waitText; }
            set
            {
                this.waitText = value;
                this.RaisePropertyChanged("WaitText");
            }
        }

        private IList<string> fileKeys;
        private bool isRefuseOrder;
        /// <summary>
        /// The returned order being resubmitted. While IsRefuseOrder is true, Init and the
        /// SelectDefault methods read their starting values from it, and CancelOrder cancels it by
        /// its Guid. Clear sets it back to null.
        /// </summary>
        private Vallevik.Model.Order refuseOrder;
        public bool IsRefuseOrder
        {
            get { return isRefuseOrder; }
            set
            {
                this.isRefuseOrder = value;
                this.RaisePropertyChanged("IsRefuseOrder");
            }
        }

        /// <summary>
        /// Stays 0 until a studio is chosen through SelectStudioCommand; CreateTask sends it as is.
        /// </summary>
        public long StudioId { get; set; }

        /// <summary>
        /// When set, SelectDefaultPhotoType looks for this id. When it is absent, the first loaded
        /// type is used.
        /// </summary>
        public long? DefaultPhotoTypeId { get; set; }

        /// <summary>
        /// When set, Init uses it as the single price instead of the price saved in the user
        /// config.
        /// </summary>
        public double? DefaultPrice { get; set; }

        private bool isTry;
        /// <summary>
        /// A trial order may have at most 3 files, may have a zero budget, and is validated again
        /// in CreateTask. The flag is also passed to the success window.
        /// </summary>
        public bool IsTry
        {
            get
            {
                return this.isTry;
            }
            set
            {
                this.isTry = value;
                this.RaisePropertyChanged("IsTry");
            }
        }

        private Vallevik.Storage.VallevikFolder folder;
        public Vallevik.Storage.VallevikFolder Folder
        {
            get { return this.folder; }
            set
            {
                this.folder = value;
                this.RaisePropertyChanged("Folder");
            }
        }

        private string orderName;
        public string OrderName
        {
            get { return orderName; }
            set
            {
                this.orderName = value;
                this.RaisePropertyChanged("OrderName");
            }
        }

        public IList<PhotoType> PhotoTypeList { get; set; }

        private PhotoType selectedPhotoType;
        public PhotoType SelectedPhotoType
        {
            get { return selectedPhotoType; }
            set
            {
                this.selectedPhotoType = value;
                this.RaisePropertyChanged("SelectedPhotoType");
            }
        }

        public IList<CreateOrderRequire> ProcessRequireList { get; set; }

        private double photoSinglePrice;
        /// <summary>
        /// Mirrors PhotoCount: the product of count and price is written to PhotoTotalPrice, which
        /// recalculates the budget.
        /// </summary>
        public double PhotoSinglePrice
        {
            get { return this.photoSinglePrice; }
            set
            {
                this.photoSinglePrice = value;
                this.RaisePropertyChanged("PhotoSinglePrice");
                PhotoTotalPrice = value * PhotoCount;
            }
        }

        private double photoTotalPrice;
        /// <summary>
        /// Every write, including the ones from PhotoCount and PhotoSinglePrice, recalculates
        /// BudgetPrice using the time requirement that is currently selected.
        /// </summary>
        public double PhotoTotalPrice
        {
            get { return this.photoTotalPrice; }
            set
            {
                this.photoTotalPrice = value;
                this.RaisePropertyChanged("PhotoTotalPrice");
                CalculationPrice();
            }
        }

        public IList<PhotoRequireCatalog> PhotoRequireCatalogList { get; set; }

        public IList<DesignRequire> DesignRequireList { get; set; }

        public IList<DesignRequire> DesignRequireInfoList { get; set; }

        private string remark;
        public string Remark
        {
            get { return this.remark; }
            set
            {
                this.remark = value;
                this.RaisePropertyChanged("Remark");
            }
        }

        private int studioPanelIndex;
        public int StudioPanelIndex
        {
            get { return studioPanelIndex; }
            set
            {
                this.studioPanelIndex = value;
                this.RaisePropertyChanged("StudioPanelIndex");
            }
        }

        private string studioKey;
        public string StudioKey
        {
            get { return this.studioKey; }
            set
            {
                this.studioKey = value;
                this.RaisePropertyChanged("StudioKey");
            }
        }

        private int studioPageIndex;
        public int StudioPageIndex
        {
            get { return studioPageIndex; }
            set
            {
                this.studioPageIndex = value;
                this.RaisePropertyChanged("StudioPageIndex");
            }
        }

        public int StudioPageSize { get; set; }

        private int studioRecordCount;
        public int StudioRecordCount
        {
            get { return studioRecordCount; }
            set
            {
                this.studioRecordCount = value;
                this.RaisePropertyChanged("StudioRecordCount");
            }
        }
     
        public IList<Studio> RecommendStudioList { get; set; }

        public IList<Studio> FavoriteStudioList { get; set; }

        public IList<TimeRequire> TimeRequireList { get; set; }

        private string tryRequireRemark;
        public string TryRequireRemark
        {
            get { return this.tryRequireRemark; }
            set
            {
                this.tryRequireRemark = value;
                this.RaisePropertyChanged("TryRequireRemark");
            }
        }

        public ObservableCollection<PhotoDto> DemoPhotoList { get; set; }

        private int demoPhotoCount;
        public int DemoPhotoCount
        {
            get { return demoPhotoCount; }
            set
            {
                this.demoPhotoCount = value;
                this.RaisePropertyChanged("DemoPhotoCount");
            }
        }


        /// <summary>
        /// Starts at the current time and is replaced by the time the server returns from
        /// refreshBackTime.
        /// </summary>
        public DateTime finishTime;
        public DateTime FinishTime
        {
            get { return this.finishTime; }
            set
            {
                this.finishTime = value;
                this.RaisePropertyChanged("FinishTime");
            }
        }


        /// <summary>
        /// Init reads IsRefuseOrder to choose the starting step and the defaults, so this has to be
        /// called before the view model loads.
        /// </summary>
        public void SetRefuseOrder(Model.Order order)
        {
            this.refuseOrder = order;
            this.IsRefuseOrder = true;
        }

        protected override void Load()
        {
            this.Init();
        }

        /// <summary>
        /// Resets the form and then fills it. PhotoSinglePrice is set after PhotoCount so that the
        /// total uses both values. A returned order then overwrites the remark, the name and
        /// FileCount. Each lookup list is fetched only when empty; a failed response leaves that
        /// list empty and its defaults unapplied.
        /// </summary>
        private void Init()
        {
            fileKeys.Clear();
            this.IsExecuting = false;
            this.Folder = new VallevikFolder { Name = "" };
            this.FileCount = 0;
            // A returned order keeps its original photo count; a new order starts at 0 until step
            // 1 counts the files.
            this.PhotoCount = IsRefuseOrder ? this.refuseOrder.PhotoCount : 0;
            this.BudgetPrice = 0;
            // A returned order opens at step 2, so no files are picked and Folder stays the empty
            // folder created above.
            this.StepIndex = this.IsRefuseOrder ? 2 : 1;
            this.StudioPanelIndex = 1;
            this.StudioKey = string.Empty;
            this.StudioPageIndex = 1;
            this.StudioRecordCount = 0;
            this.Remark = this.OrderName = this.TryRequireRemark = string.Empty;
            this.DesignRequireInfoList.Clear();
            this.RecommendStudioList.Clear();
            this.FavoriteStudioList.Clear();
            this.FinishTime = DateTime.Now;
            // The price comes from DefaultPrice first and otherwise from the user config.
            // CreateTask saves that config price after each successful order.
            if (this.DefaultPrice.HasValue)
            {
                this.PhotoSinglePrice = this.DefaultPrice.Value;
            }
            else
            {
                this.PhotoSinglePrice = GlobalContext.Current.UserConfig.Price;
            }
            if (this.IsRefuseOrder)
            {
                this.Remark = this.refuseOrder.OrderInfo.Remark;
                this.OrderName = this.refuseOrder.Name;
                this.FileCount = this.refuseOrder.Quantity;
            }
            if (this.PhotoTypeList.Count == 0)
            {
                Task.Factory.StartNew<ApiResponse<List<PhotoType>>>(() =>
                {
                    return SystemConfigService.GetPhotoType(GlobalContext.Current.BasicParam);
                }).ContinueWith((r) =>
                {
                    var response = r.Result;
                    if (!response.Success)
                    {
                        return;
                    }

                    // Copies the customer's minimum price onto the fetched photo type with the
                    // same id. This happens on the background thread, before the items reach the
                    // bound list. A quotation with no matching type is ignored.
                    var quotations = GlobalContext.Current.CustomerInfo.PhotoTypeQuotation;
                    foreach (var quotation in quotations)
                    {
                        var dv = response.Result.FirstOrDefault(pt => pt.Id == quotation.PhotoType);
                        if (dv != null)
                        {
                            dv.MinPrice = quotation.MinPrice;
                        }
                    }
                    // Items are added on the dispatcher because these lists are bound to the view.
                    // The default selection runs only after every item is present.
                    App.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (var pt in response.Result)
                        {
                            this.PhotoTypeList.Add(pt);
                        }
                        SelectDefaultPhotoType();
                    }), null);
                });
            }
            else
            {
                this.SelectDefaultPhotoType();
            }

            if (this.ProcessRequireList.Count == 0)
            {
                Task.Factory.StartNew<ApiResponse<List<CreateOrderRequire>>>(() =>
                {
                    return SystemConfigService.GetProcessRequire(GlobalContext.Current.BasicParam);
                }).ContinueWith((r) =>
                {
                    var response = r.Result;
                    if (!response.Success)
                    {
                        return;
                    }
                    App.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (var opr in response.Result)
                        {
                            this.ProcessRequireList.Add(opr);
                        }
                        SelectDefaultProcessRequire();
                    }), null);
                });
            }
            else
            {
                this.SelectDefaultProcessRequire();
            }
            if (this.PhotoRequireCatalogList.Count == 0)
            {
                Task.Factory.StartNew<ApiResponse<List<PhotoRequireCatalog>>>(() =>
                {
                    return SystemConfigService.GetPhotoRequireCatalog(GlobalContext.Current.BasicParam);
                }).ContinueWith((r) =>
                {
                    var response = r.Result;
                    if (!response.Success)
                    {
                        return;
                    }
                    App.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (var prc in response.Result)
                        {
                            this.PhotoRequireCatalogList.Add(prc);
                        }
                        SelectDefaultPhotoRequireCatalog();
                    }), null);
                });
            }
            else
            {
                SelectDefaultPhotoRequireCatalog();
            }
            if (this.DesignRequireList.Count == 0)
            {
                Task.Factory.StartNew<ApiResponse<List<DesignRequire>>>(() =>
                {
                    return SystemConfigService.GetDesignRequire(GlobalContext.Current.BasicParam);
                }).ContinueWith((r) =>
                {
                    var response = r.Result;
                    if (!response.Success)
                    {
                        return;
                    }
                    foreach (var item in response.Result)
                    {
                        // Wiring this callback makes the budget follow any change to a design
                        // requirement's total, without a separate recalculation step.
                        item.OnTotalPriceChanged = CalculationPrice;

                        // The customer's quoted price becomes the starting price that AddDesign
                        // copies in. The ?. lets a missing quotation list fall back to 0, just
                        // like a missing entry.
                        var quotation = GlobalContext.Current.CustomerInfo.DesignRequireQuotation?.FirstOrDefault(dq => dq.DesignRequireId == item.Id);
                        item.DefaultPrice = quotation == null ? 0 : quotation.Price;
                    }
                    App.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (var dr in response.Result)
                        {
                            this.DesignRequireList.Add(dr);
                        }
                        SelectDefaultDesignRequire();
                    }), null);
                });
            }
            else
            {
                this.SelectDefaultDesignRequire();
            }
            if (this.TimeRequireList.Count == 0)
            {
                Task.Factory.StartNew<ApiResponse<IList<TimeRequire>>>(() =>
                {
                    return SystemConfigService.GetTimeRequire(GlobalContext.Current.BasicParam);
                }).ContinueWith((r) =>
                {
                    var response = r.Result;
                    if (!response.Success)
                    {
                        return;
                    }
                    App.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (var dr in response.Result)
                        {
                            // Deselecting an item does nothing here. Only the newly selected item
                            // recalculates the budget and asks for a new finish time, so switching
                            // items does the work once.
                            dr.OnSelectedChanged = (p) =>
                            {
                                if (!p.IsSelected)
                                {
                                    return;
                                }
                                var tr = p as TimeRequire;
                                CalculationPrice(tr);
                                refreshBackTime(tr.Id);
                            };
                            TimeRequireList.Add(dr);
                        }
                        SelectDefaultTimeRequire();
                    }), null);
                });
            }
            else
            {
                SelectDefaultTimeRequire();
            }
        }

        /// <summary>
        /// Asks the server for the finish time of the given time requirement on a thread-pool task
        /// and parses the returned string with DateTime.Parse. An unsuccessful response leaves
        /// FinishTime as it was.
        /// </summary>
        private void refreshBackTime(long timeRequire)
        {
            Task.Factory.StartNew(() =>
            {
                var response = OrderService.GetBackTime(timeRequire, GlobalContext.Current.BasicParam);
                if (response.Success)
                {
                    this.FinishTime = DateTime.Parse(response.Result);
                }
            });
        }

        /// <summary>
        /// Resets more than Init does: it also clears the reference-upload tracking, sets Folder to
        /// null and drops the returned order. The lookup lists and their items are kept for the
        /// next Init. PhotoSinglePrice, StudioId, StudioName and IsTry are not reset here.
        /// </summary>
        protected override void Clear()
        {
            this.fileKeys.Clear();
            ckpUploadFlag.Clear();
            this.ckpSeq = 0;
            this.IsExecuting = false;
            this.Folder = null;
            this.FileCount = 0;
            this.PhotoCount = 0;
            this.BudgetPrice = 0;
            this.StepIndex = 1;
            this.StudioPanelIndex = 1;
            this.StudioKey = string.Empty;
            this.StudioPageIndex = 1;
            this.StudioRecordCount = 0;
            this.Remark = this.OrderName = this.TryRequireRemark = string.Empty;
            this.FinishTime = DateTime.Now;
            this.DesignRequireInfoList.Clear();
            this.RecommendStudioList.Clear();
            this.FavoriteStudioList.Clear();
            this.IsRefuseOrder = false;
            this.refuseOrder = null;
            Vallevik.Behaviors.TabIndexBehavior.Remove(null);
        }

        /// <summary>
        /// If DefaultPhotoTypeId matches nothing, SelectedPhotoType becomes null and checkInput
        /// asks the user to pick a type.
        /// </summary>
        private void SelectDefaultPhotoType()
        {
            if (DefaultPhotoTypeId.HasValue)
            {
                this.SelectedPhotoType = this.PhotoTypeList.FirstOrDefault(pt => pt.Id == DefaultPhotoTypeId.Value);
            }
            else
            {
                this.SelectedPhotoType = this.PhotoTypeList[0];
            }
        }

        private void SelectDefaultProcessRequire()
        {
            foreach (var opr in ProcessRequireList)
            {
                // A new order selects every process requirement. A returned order selects only
                // those whose id appears in its own process requirement list.
                opr.IsSelected = IsRefuseOrder ? refuseOrder.OrderInfo.ProcessRequire.Count(p => p.ProcessRequireId == opr.Id) > 0 : true;
            }
        }

        /// <summary>
        /// First clears every item's selection and example photos in every catalog. A returned
        /// order then selects the item recorded for each catalog. A new order selects the item
        /// marked as default, or the first item when none is marked.
        /// </summary>
        private void SelectDefaultPhotoRequireCatalog()
        {
            foreach (var prc in PhotoRequireCatalogList)
            {
                foreach (var c in prc.Items)
                {
                    c.IsSelected = false;
                    c.ExamplePhotoList.Clear();
                    if (IsRefuseOrder)
                    {
                        // Only the first entry recorded for this catalog is used, and only the
                        // item whose id matches it gets selected and gets the copies of its
                        // example photos.
                        var orprc = refuseOrder.OrderInfo.PhotoRequire.FirstOrDefault(require => require.CatalogId == prc.Id);
                        if (orprc != null && orprc.PhotoRequireId == c.Id)
                        {
                            c.IsSelected = true;
                            c.UseReferencePhoto = orprc.HaveExamplePhoto;
                            if (c.UseReferencePhoto)
                            {
                                foreach (var photo in orprc.ExamplePhotos)
                                {
                                    c.ExamplePhotoList.Add(photo);
                                }
                            }
                        }
                    }
                }
                // For a returned order this branch is skipped, so a catalog the order has no entry
                // for ends with nothing selected.
                if (!IsRefuseOrder)
                {
                    var photoRequireInfo = prc.Items.FirstOrDefault(item => item.IsDefault);
                    if (photoRequireInfo != null)
                    {
                        photoRequireInfo.isSelected = true;
                    }
                    else
                    {
                        prc.Items[0].IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Resets each design requirement's quantity and field values. For a returned order it
        /// copies the stored values back and adds the requirement to DesignRequireInfoList. Tab
        /// indices are numbered on from TabIndexBehavior.CurrentIndex, fields first and then the
        /// two requirement indices. For example, starting at 10 with two fields gives 11 and 12,
        /// then DisplayIndex 13 and DisplayIndex2 14.
        /// </summary>
        private void SelectDefaultDesignRequire()
        {
            var displayIndex = Vallevik.Behaviors.TabIndexBehavior.CurrentIndex;
            foreach (var dr in DesignRequireList)
            {
                dr.Quantity = 0;
                foreach (var field in dr.Fields)
                {
                    field.Value = string.Empty;
                }
                if (IsRefuseOrder)
                {
                    // Design requirements the returned order does not list keep their reset values
                    // and are not added to the chosen list.
                    var odr = refuseOrder.OrderInfo.DesignRequire.FirstOrDefault(d => d.RequireId == dr.Id);
                    if (odr != null)
                    {
                        foreach (var field in dr.Fields)
                        {
                            field.Value = odr.Fields.FirstOrDefault(of => of.FieldId == field.Id).Value;
                            field.DisplayIndex = ++displayIndex;
                        }
                        dr.DisplayIndex = ++displayIndex;
                        dr.DisplayIndex2 = ++displayIndex;
                        dr.Quantity = odr.Quantity;
                        dr.Price = odr.Price;
                        this.DesignRequireInfoList.Add(dr);
                    }
                }
            }
        }

        /// <summary>
        /// Clears every selection and then selects one item: the first in the list for a new order,
        /// or the item with the returned order's time requirement id.
        /// </summary>
        private void SelectDefaultTimeRequire()
        {
            foreach (var tr in this.TimeRequireList)
            {
                tr.isSelected = false;
            }
            var defaultTimeRequire = IsRefuseOrder ? this.TimeRequireList.FirstOrDefault(tr => tr.Id == this.refuseOrder.OrderInfo.TimeRequireId) : TimeRequireList[0];
            defaultTimeRequire.isSelected = true;
        }

        private void CalculationPrice()
        {
            var timeRequire = TimeRequireList.FirstOrDefault(t => t.IsSelected);
            CalculationPrice(timeRequire);
        }

        /// <summary>
        /// BudgetPrice = (photo total + the sum of the chosen design totals) × the time multiplier.
        /// A missing time requirement or a Price of 0 counts as 1. For example, (25 + 15) × 1.5 =
        /// 60.
        /// </summary>
        private void CalculationPrice(TimeRequire timeRequire)
        {
            BudgetPrice = (this.PhotoTotalPrice + DesignRequireInfoList.Sum(dr => dr.TotalPrice)) * (timeRequire == null ? 1 : timeRequire.Price == 0 ? 1 : timeRequire.Price);
        }

        private void CalculationTime(TimeRequire timeRequire)
        {
            this.FinishTime = DateTime.Now.AddHours(timeRequire.UseHours);
        }

        /// <summary>
        /// Cancels the returned order on the server after a confirmation. The request runs on a
        /// background task. On failure the wait state is cleared and the server's message is shown;
        /// on success the wizard is reset and closed.
        /// </summary>
        private void CancelOrder()
        {
            var confirm = TJMessageBox.ShowConfirm(View.CreateOrder.Current, "确认", "确认取消此订单吗？");
            if (confirm != true)
            {
                return;
            }
            IsExecuting = true;
            this.WaitText = "正在取消订单";
            Task.Factory.StartNew<ApiResponse>(() =>
            {
                return OrderService.CancelOrder(refuseOrder.Guid, GlobalContext.Current.BasicParam);
            }).ContinueWith((r) =>
            {
                var response = r.Result;
                if (!response.Success)
                {
                    App.Current.Dispatcher.BeginInvoke(new Action(() => {
                        this.IsExecuting = false;
                        TJMessageBox.Show(View.CreateOrder.Current, "提示", response.Error.Message);
                    }), null);
                    return;
                }
                App.Current.Dispatcher.BeginInvoke(new Action(() => {
                    TJMessageBox.Show(View.CreateOrder.Current, "提示", "订单取消成功");
                    // State is reset and the view is closed on the UI thread, which owns the
                    // bound lists.
                    Clear();
                    Messenger.Default.Send(string.Empty, "closeCreateOrder");
                }), null);
            });
        }

        /// <summary>
        /// Adding a requirement already in the list does nothing. A new one starts at its quoted
        /// DefaultPrice and is given tab indices the same way as returned-order items.
        /// </summary>
        private void AddDesign(DesignRequire dr)
        {
            if (DesignRequireInfoList.Contains(dr))
            {
                return;
            }
            dr.Price = dr.DefaultPrice; //设置价格
            DesignRequireInfoList.Add(dr);

            // The same tab index numbering as SelectDefaultDesignRequire is used.
            var displayIndex = Vallevik.Behaviors.TabIndexBehavior.CurrentIndex;
            foreach (var field in dr.Fields)
            {
                field.DisplayIndex = ++displayIndex;
            }
            dr.DisplayIndex = ++displayIndex;
            dr.DisplayIndex2 = ++displayIndex;
        }

        /// <summary>
        /// Collects every tab index the requirement used (DisplayIndex, DisplayIndex2 and one per
        /// field) so TabIndexBehavior can release them. It also zeroes the price and quantity and
        /// blanks the fields, so adding the requirement again starts fresh.
        /// </summary>
        private void DeleteDesign(DesignRequire dr)
        {
            var displayIndex = new List<int>();
            displayIndex.Add(dr.DisplayIndex);
            displayIndex.Add(dr.DisplayIndex2);
            DesignRequireInfoList.Remove(dr);
            dr.Price = 0;
            dr.Quantity = 0;
            foreach (var field in dr.Fields)
            {
                displayIndex.Add(field.DisplayIndex);
                field.Value = string.Empty;
            }
            Vallevik.Behaviors.TabIndexBehavior.Remove(displayIndex);
        }

        //参考片操作
        public ICommand SelectedCKPCommand { get; set; }
        public ICommand DeleteCKPCommand { get; set; }

        /// <summary>
        /// Incremented for each chosen reference photo and reset only by Clear. Each value is used
        /// once as the Tag that links a photo, its upload task and its entry in ckpUploadFlag.
        /// </summary>
        private long ckpSeq;//参考片序列号
        /// <summary>
        /// A key is present while that photo's upload is running. The stored value is always false
        /// and is never read; checkInput only looks at the number of keys.
        /// </summary>
        private Dictionary<long, bool> ckpUploadFlag = new Dictionary<long, bool>();//参考片上传中的标识

        /// <summary>
        /// Lets the user pick reference photos for one photo requirement and starts an upload task
        /// for each of them. The limit counts photos already attached: 2 existing plus 2 picked
        /// makes 4, so the whole selection is refused and nothing is added.
        /// </summary>
        private void SelectedCKP(PhotoRequireInfo item)
        {
            var files = FileDialogHelper.SelectMultiFile(string.Empty, GlobalContext.Current.WebImgFilters, View.CreateOrder.Current, GlobalContext.MaxTryCompletedImageSize);
            if (files != null && files.Count > 0)
            {
                if (files.Count() + item.ExamplePhotoList.Count > 3)
                {
                    TJMessageBox.Show(View.CreateOrder.Current, "提示", "最多只能选择3个参考片");
                    return;
                }
                foreach (var file in files)
                {
                    var fi = new System.IO.FileInfo(file);
                    var photo = new Vallevik.Model.PhotoDto
                    {
                        TempUrl = fi.FullName,
                        FileSize = fi.Length,
                        Tag = ++ckpSeq//上传的唯一标识
                    };
                    // The photo appears in the list at once and shows its progress while it
                    // uploads. Its Id stays 0 until the upload succeeds.
                    item.ExamplePhotoList.Add(photo);
                    var sf = new StorageFileInfo(Core.Storage.StorageFileType.Order) { LocalPath = file, TaskType = CloudTasks.QiniuUploader };
                    var task = StorageFactory.CreateTask(CloudTasks.QiniuUploader);
                    task.Data = photo;
                    task.File = sf;
                    task.Tag = photo.Tag;
                    task.OnCompleted += Task_OnCompleted;
                    task.OnProcessChanged += Task_OnProcessChanged;
                    // Registered before Start so that the completion handler always finds, and
                    // removes, the entry.
                    ckpUploadFlag[photo.Tag] = false;
                    task.Start();
                }
            }
        }

        /// <summary>
        /// Turns the uploaded byte count into a whole-number percentage; for example, 512 of 2048
        /// bytes gives 25.
        /// </summary>
        private void Task_OnProcessChanged(IStorageTask sender, long uploadedBytes, long totalBytes, long newBytes)
        {
            var photo = (PhotoDto)sender.Data;
            photo.CurrentProgress = Math.Round(((double)uploadedBytes / (double)totalBytes) * 100, 0);
        }

        /// <summary>
        /// The pending flag is removed whether or not the upload succeeded. On success the photo
        /// takes the server's PhotoId, which CreateTask needs. On failure the photo is taken off
        /// its list.
        /// </summary>
        private void Task_OnCompleted(IStorageTask sender, bool successfully, string error)
        {
            ckpUploadFlag.Remove(sender.Tag);
            if (successfully)
            {
                var photo = (PhotoDto)sender.Data;
                photo.CurrentProgress = 0;
                photo.Id = sender.File.PhotoId;
                photo.ThumbnailUrl = photo.TempUrl;
                return;
            }
            //移除 (on the UI thread, which owns the bound photo lists)
            App.Current.Dispatcher.BeginInvoke(new Action(() => DeleteCKP((PhotoDto)sender.Data)));
        }

        /// <summary>
        /// Removing the flag as well means a photo deleted while still uploading no longer blocks
        /// checkInput. Only selected items are searched, because example photos are only attached
        /// to the selected item.
        /// </summary>
        private void DeleteCKP(PhotoDto p)
        {
            if (p == null)
            {
                return;
            }
            ckpUploadFlag.Remove(p.Tag);
            foreach (var prc in PhotoRequireCatalogList)
            {
                foreach (var c in prc.Items)
                {
                    if (c.IsSelected && c.ExamplePhotoList.Contains(p))
                    {
                        c.ExamplePhotoList.Remove(p);
                    }
                }
            }
        }

        //一键找工作室操作
        public ICommand SelectStudioIndexCommand { get; set; }
        public ICommand OnRecommendStudioIndexChangedCommand { get; set; }
        public ICommand OpenStudioCommand { get; set; }
        public ICommand CollectStudioCommand { get; set; }
        public ICommand RemoveStudioCommand { get; set; }
        /// <summary>
        /// Puts a studio of the recommended or favourite list into StudioId and StudioName.
        /// </summary>
        public ICommand SelectStudioCommand { get; set; }
        public ICommand SearchStudioCommand { get; set; }

        /// <summary>
        /// A new search always starts again at page 1.
        /// </summary>
        private void SearchStudio()
        {
            StudioPageIndex = 1;
            SearchRecommendStudio();
        }

        /// <summary>
        /// Fetches one page of recommended studios filtered by the search key, photo type, single
        /// price and file count. The price is cast to int and truncated, so 2.9 is sent as 2. The
        /// record count is set to 0 first, and a failed request leaves the list empty.
        /// </summary>
        private void SearchRecommendStudio()
        {
            Task.Factory.StartNew<Vallevik.Model.ApiResponse<RecommendStudio>>(() =>
            {
                return PhotoStudioService.GetRecommendStudio(this.StudioKey, this.SelectedPhotoType.Id, (int)this.PhotoSinglePrice, this.FileCount, (StudioPageIndex - 1) * StudioPageSize, StudioPageSize, GlobalContext.Current.BasicParam);
            }).ContinueWith(r => {
                var response = r.Result;
                StudioRecordCount = 0;
                if (!response.Success)
                {
                    App.Current.Dispatcher.BeginInvoke(new Action(() => {
                        RecommendStudioList.Clear();
                    }));
                    return;
                }
                StudioRecordCount = response.Result.TotalCount;
                App.Current.Dispatcher.BeginInvoke(new Action(() => {
                    RecommendStudioList.Clear();
                    foreach (var s in response.Result.Items)
                    {
                        RecommendStudioList.Add(s);
                    }
                }));
            });
        }

        /// <summary>
        /// Reloads the favourite studios for the current photo type and file count, with no paging.
        /// A failed request leaves the list empty instead of stale.
        /// </summary>
        private void GetFavoriteStudio()
        {
            Task.Factory.StartNew<Vallevik.Model.ApiResponse<RecommendStudio>>(() =>
            {
                return PhotoStudioService.GetFavoriteStudio(this.SelectedPhotoType.Id, this.FileCount, GlobalContext.Current.BasicParam);
            }).ContinueWith(r =>
            {
                var response = r.Result;
                if (!response.Success)
                {
                    App.Current.Dispatcher.BeginInvoke(new Action(() => {
                        FavoriteStudioList.Clear();
                    }));
                    return;
                }
                App.Current.Dispatcher.BeginInvoke(new Action(() => {
                    FavoriteStudioList.Clear();
                    foreach (var s in response.Result.Items)
                    {
                        FavoriteStudioList.Add(s);
                    }
                }));
            });

        }

        /// <summary>
        /// Hands the studio's id and name to whatever handles the openStudioDetail message; a null
        /// studio is ignored.
        /// </summary>
        private void OpenStudio(StudioSimpleInfo simpleInfo)
        {
            if (simpleInfo == null)
            {
                return;
            }
            Messenger.Default.Send(simpleInfo, "openStudioDetail");
        }

        //样片操作
        public ICommand SelectDemoPhotoCommand { get; set; }
        public ICommand ClearDemoPhotoCommand { get; set; }

        private void ClearDemoPhoto(PhotoDto p)
        {
            DemoPhotoList.Remove(p);
        }

        //创建任务
        public ICommand CreateTaskCommand { get; set; }
        /// <summary>
        /// Validates, asks the user to confirm, builds the API model from the current selections,
        /// and posts it on a background task. Non-trial orders were already validated when leaving
        /// step 2, so only trial orders are checked again here.
        /// </summary>
        private void CreateTask()
        {
            if (isTry)
            {
                if (!checkInput()) {
                    return;
                }
            }

            var selectTime = TimeRequireList.FirstOrDefault(t => t.IsSelected);
            // The summary is confirmed before the order is sent.
            if (new CreateOrderComfirmWindow((decimal)BudgetPrice, StudioName, selectTime?.Name, PhotoCount) { Owner = View.CreateOrder.Current }.ShowDialog() != true)
            {
                return;
            }
            var orderModel = new Vallevik.Model.Api_Entites.CreateOrder
            {
                name = this.OrderName,
                photoTypeId = this.SelectedPhotoType.Id,
                timeRequireId = selectTime.Id,
                price = this.PhotoSinglePrice,
                quantity = this.PhotoCount,
                remark = this.Remark,
                studioId = this.StudioId,
                isTry = this.IsTry,
                referenceOrderGuid = IsRefuseOrder ? this.refuseOrder.Guid : string.Empty
            };
            // Only the ticked process requirements are sent.
            foreach (var opr in ProcessRequireList)
            {
                if (!opr.IsSelected)
                {
                    continue;
                }
                orderModel.processRequire.Add(new ProcessRequireInput { processRequireId = opr.Id });
            }
            foreach (var prc in this.PhotoRequireCatalogList)
            {
                IList<PhotoRequireExampleInput> exampleInput = null;
                var pr = prc.Items.FirstOrDefault(c => c.IsSelected);
                // A catalog with nothing selected (a returned order may have no entry for it) is
                // left out.
                if (pr == null)
                {
                    continue;
                }
                // examplePhotos stays null when the selected item has no example photos. Photos
                // whose Id is still 0 (not uploaded) are skipped, so the list can also end up
                // empty.
                if (pr.ExamplePhotoList.Count > 0)
                {
                    exampleInput = new List<PhotoRequireExampleInput>();
                    foreach (var p in pr.ExamplePhotoList)
                    {
                        if (p.Id == 0)
                        {
                            continue;
                        }
                        exampleInput.Add(new PhotoRequireExampleInput { photoId = p.Id });
                    }
                }
                orderModel.photoRequire.Add(new PhotoRequireInput
                {
                    catalogId = prc.Id,
                    photoRequireId = pr.Id,
                    examplePhotos = exampleInput
                });
            }
            // Every chosen design requirement is sent with its quantity, price and the value of
            // each of its fields.
            foreach (var dr in this.DesignRequireInfoList)
            {
                var item = new DesignRequireInput { requireId = dr.Id, quantity = dr.Quantity, price = dr.Price };
                foreach (var field in dr.Fields)
                {
                    item.fields.Add(new DesignRequireFieldInput { fieldId = field.Id, value = field.Value });
                }
                orderModel.designRequire.Add(item);
            }
            this.IsExecuting = true;
            this.WaitText = "正在创建订单";
            Task.Factory.StartNew<ApiResponse<OrderCreateResult>>(() =>
            {
                return OrderService.CreateOrder(orderModel, GlobalContext.Current.BasicParam);
            }).ContinueWith(
            (r) =>
            {
                var response = r.Result;
                if (!response.Success)
                {
                    App.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.IsExecuting = false;
                        TJMessageBox.Show(View.CreateOrder.Current, "派单失败", response.Error.Message);
                    }), null);
                    return;
                }
                // Only a new order uploads files. A returned order started at step 2 with an empty
                // folder, so there is nothing to upload for it.
                if (!IsRefuseOrder)
                {
                    var order = new Vallevik.Model.Order
                    {
                        Guid = response.Result.OrderGuid,
                        Name = this.OrderName,
                        OrderInfo = new OrderInfo { }
                    };
                    // The upload job is tied to the new order's guid and to the message guid and
                    // title from the server.
                    var job = new Vallevik.Storage.Job(this.Folder, order.Name, order.Guid, response.Result.Message.Guid, response.Result.Message.Title, Storage.StorageType.Upload);
                    StorageManager.Current.RunJob(job);
                }

                App.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.isExecuting = false;
                    Messenger.Default.Send(string.Empty, "closeCreateOrder");
                    // Clear leaves PhotoSinglePrice and IsTry untouched, so the price saved next
                    // and the flag passed to the success window are the values this order just
                    // used.
                    Clear();

                    GlobalContext.Current.UserConfig.Price = this.PhotoSinglePrice;
                    GlobalContext.Current.UserConfig.Save();
                    var s = new View.CreateOrderSuccessWindow(isTry, response.Result.QrCode);
                    s.ShowDialog();
                }), null);
            });
        }

        #region 订单数据验证

        /// <summary>
        /// Checks the form in order and stops at the first failure, showing a prompt. A trial order
        /// may have a zero budget. The last check only warns: for example, 10 files with a count of
        /// 8 asks the user to confirm, and declining keeps them on the form.
        /// </summary>
        private bool checkInput()
        {
            if (string.IsNullOrEmpty(OrderName))
            {
                TJMessageBox.Show(View.CreateOrder.Current, "提示", "请填写订单名称");
                return false; ;
            }
            if (this.PhotoCount == 0)
            {
                TJMessageBox.Show(View.CreateOrder.Current, "提示", "修片数量不能为0");
                return false;
            }
            if (this.SelectedPhotoType == null)
            {
                TJMessageBox.Show(View.CreateOrder.Current, "提示", "请选择修片类型");
                return false;
            }
            var countOfProcessRequire = ProcessRequireList.Count(p => p.IsSelected);
            if (countOfProcessRequire == 0)
            {
                TJMessageBox.Show(View.CreateOrder.Current, "提示", "请选择工序要求");
                return false;
            }
            if (this.BudgetPrice == 0 && !IsTry)
            {
                TJMessageBox.Show(View.CreateOrder.Current, "提示", "预算价格不能为0");
                return false;
            }
            // The order would otherwise be sent while reference photos still have Id 0, and
            // CreateTask would drop those photos.
            if (ckpUploadFlag.Count > 0)
            {
                TJMessageBox.Show(View.CreateOrder.Current, "提示", "参考片正在上传中，请等待参考片上传完成");
                return false;
            }

            if (this.PhotoCount != this.FileCount)
            {
                var r = TJMessageBox.ShowConfirm(View.CreateOrder.Current, "警告", "您填写的修片数量和文件实际数量不一致，是否确认?");
                if (r != true)
                {
                    return false;
                }
            }
            return true;
        }


        
        #endregion
    }
}
