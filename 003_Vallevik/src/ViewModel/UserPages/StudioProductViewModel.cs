/*
 * Lists the studio's products and handles editing and refreshing each one. Products load on a
 * background task, and the result is applied on the UI thread. Editing first checks the account's
 * certification and lockout state. It then hands the product to the shared update view model,
 * opens the edit window, and reloads the list if that window returns true. Refreshing uses up one
 * of the product's daily refresh counts. The server's returned count is written back to the
 * product.
 */
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Windows;
using Vallevik.Model;
using System.Windows.Input;
using System.Threading.Tasks;
using Vallevik.Services;
using System;

namespace Vallevik.ViewModel.UserPages
{
    public class StudioProductViewModel : BaseViewModel
    {
        #region binding and command
        private ObservableCollection<StudioProduct> products;
        public ObservableCollection<StudioProduct> Products
        {
            get { return products; }
            set 
            {
                products = value;
                RaisePropertyChanged("Products");
            }
        }

        private bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            set 
            {
                isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public ICommand EditProductCommand { get; set; }
        public ICommand RefreshProduct { get; set; }
        #endregion
        #region ctor
        public StudioProductViewModel()
        {
            // Starts empty so the view has a collection to bind to before the first load finishes.
            Products = new ObservableCollection<StudioProduct>();
            EditProductCommand = new RelayCommand<StudioProduct>(openEditProductWindow);
            RefreshProduct = new RelayCommand<StudioProduct>(doRefreshProduct);
        }
        #endregion

        protected override void Load()
        {
            loadProducts();
        }
        #region commands methods
        /// <summary>
        /// 加载摄影摄影师接单的产品信息
        /// </summary>
        private void loadProducts()
        {
            IsLoading = true;
            Task.Factory.StartNew(() =>
            {
                var productsRequest = PhotoStudioService.GetPhotoStudioProduct(GlobalContext.Current.BasicParam);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // On failure the previous list stays in place; only the loading flag is
                    // cleared.
                    if (productsRequest.Success)
                    {
                        // A new collection replaces the old one, and the Products setter tells the
                        // view.
                        Products = new ObservableCollection<StudioProduct>(productsRequest.Result);
                    }
                    IsLoading = false;
                }));
            });
        }

        private void openEditProductWindow(StudioProduct product)
        {
            // The account checks run in this order and each stops the edit with its own message:
            // the value 0, 审核不通过, 待审核, and finally a locked-out account.
            if (GlobalContext.Current.CustomerInfo.CertifiedStauts == 0)
            {
                CalbeFen.TJMessageBox.Show(null, "提示", "您的账户未提交审核，不能编辑产品");
                return;
            }
            if (GlobalContext.Current.CustomerInfo.CertifiedStauts == Model.Enums.CertifiedStauts.审核不通过)
            {
                CalbeFen.TJMessageBox.Show(null, "提示", "您的账户信息审核不通过，不能编辑产品");
                return;
            }
            if (GlobalContext.Current.CustomerInfo.CertifiedStauts == Model.Enums.CertifiedStauts.待审核)
            {
                CalbeFen.TJMessageBox.Show(null, "提示", "您的账户信息在审核期间不能编辑产品");
                return;
            }
            if (GlobalContext.Current.CustomerInfo.LockoutEnabled)
            {
                CalbeFen.TJMessageBox.Show(null, "提示", "您的账户已冻结，不能编辑产品");
                return;
            }
            // The product goes to the shared update view model before the window is created, so
            // the window's fields are filled from this product.
            GlobalContext.Current.VM.StudioProductUpdateWindowVM.Product = product;
            var dialog = new View.StudioProductUpdateWindow();
            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // A reload runs only on a true result, so a cancelled edit leaves the list as it
                // was.
                loadProducts();
            }
        }
        /// <summary>
        /// 刷新产品排序
        /// </summary>
        /// <param name="product"></param>
        private void doRefreshProduct(StudioProduct product)
        {
            // With no refreshes left, no request is sent and no confirmation is asked.
            if (product.RefreshCount == 0)
            {
                CalbeFen.TJMessageBox.ShowDialog(null, "提示", "今日无可用次数");
                return;
            }
            var result = CalbeFen.TJMessageBox.ShowConfirm(null, "确认", "确定要刷新吗?");
            if (result.HasValue && result.Value)
            {
                IsLoading = true;
                Task.Factory.StartNew(() =>
                {
                    var request = PhotoStudioService.RefreshProduct(product.Id, GlobalContext.Current.BasicParam);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        IsLoading = false;
                        if (request.Success)
                        {
                            // The remaining count comes from the server rather than being
                            // decremented here, so the displayed count follows the server's count.
                            product.RefreshCount = request.Result.Value;
                        }
                        else
                        {
                            CalbeFen.TJMessageBox.Show(null, "刷新失败", request.Error.Message);
                        }
                    }));
                });
            }
        }
        #endregion
    }
}
