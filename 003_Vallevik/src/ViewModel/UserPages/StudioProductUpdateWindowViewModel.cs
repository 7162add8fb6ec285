/*
 * Backs the product edit window, which edits one studio product's price and example photos.
 * Assigning Product copies its price, type name and examples into editable properties and builds a
 * price-range hint. The photo commands work only on the local Photos collection. save checks the
 * price range, the photo count and the description length. It then writes the photos and price
 * back to the product, posts the product on a background task and, on success, sends the
 * "closeStudioProduct" message. sale and unsale set a status before calling save. Product must be
 * assigned before any command runs, because Photos is built there.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Vallevik.Model;
using System.Windows.Input;
using System.Threading.Tasks;
using Vallevik.Services;

namespace Vallevik.ViewModel.UserPages
{
    public class StudioProductUpdateWindowViewModel : BaseViewModel
    {
        #region binding and command
        private string photoTypeName;
        public string PhotoTypeName
        {
            get { return photoTypeName; }
            set
            {
                photoTypeName = value;
                RaisePropertyChanged("PhotoTypeName");
            }
        }

        private decimal price;
        public decimal Price
        {
            get { return price; }
            set
            {
                price = value;
                RaisePropertyChanged("Price");
            }
        }

        private ObservableCollection<StudioProductPhoto> photos;
        public ObservableCollection<StudioProductPhoto> Photos
        {
            get { return photos; }
            set
            {
                photos = value;
                RaisePropertyChanged("Photos");
            }
        }
        /// <summary>
        /// 创建或修改照片(打开创建或修改照片窗口)
        /// </summary>
        public ICommand CreateNewPhotoCommand { get; set; }
        /// <summary>
        /// 保存产品的修改
        /// </summary>
        public ICommand SavePhotoCommand { get; set; }
        /// <summary>
        /// 上架产品
        /// </summary>
        public ICommand SaleProductCommand { get; set; }
        /// <summary>
        /// 下架产品
        /// </summary>
        public ICommand UnSaleProductCommand { get; set; }
        /// <summary>
        /// 移除照片
        /// </summary>
        public ICommand RemovePhotoCommand { get; set; }
        /// <summary>
        /// 设为封面
        /// </summary>
        public ICommand SetFrontCoverCommand { get; set; }
        /// <summary>
        /// Photos is a new collection copied from Examples, so adding, removing or reordering
        /// photos leaves the product untouched until save copies them back.
        /// </summary>
        private StudioProduct product;
        public StudioProduct Product
        {
            get { return product; }
            set 
            {
                product = value;
                photos = new ObservableCollection<StudioProductPhoto>(product.Examples);
                PhotoTypeName = product.PhotoTypeName;
                Price = product.Price;
                // PriceRange is non-null only when both bounds exist, and save uses that as its
                // signal to check the price. "0.#" shows at most one decimal, so 199.50 becomes
                // "199.5" and 200 stays "200".
                if (product.MinimumPrice != null && product.MaximumPrice != null)
                {
                    PriceRange = string.Format("提示，该品类的价格应该在{0:0.#}-{1:0.#}元之间",product.MinimumPrice, product.MaximumPrice);
                }
                else
                {
                    PriceRange = null;
                }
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

        private string priceRange;
        public string PriceRange
        {
            get { return priceRange; }
            set 
            {
                priceRange = value;
                RaisePropertyChanged("PriceRange");
            }
        }
        #endregion
        public StudioProductUpdateWindowViewModel()
        {
            CreateNewPhotoCommand = new RelayCommand(openCreateOrUpdatePhotoWindow);
            SavePhotoCommand = new RelayCommand(save);
            SaleProductCommand = new RelayCommand(sale);
            UnSaleProductCommand = new RelayCommand(unsale);

            RemovePhotoCommand = new RelayCommand<StudioProductPhoto>(removePhoto);
            SetFrontCoverCommand = new RelayCommand<StudioProductPhoto>(setFrontCover);
        }

        /// <summary>
        /// Nothing is loaded here; all state comes from the Product setter.
        /// </summary>
        protected override void Load()
        {
        }

        /// <summary>
        /// 打开更新产品照片信息窗口
        /// </summary>
        private void openCreateOrUpdatePhotoWindow()
        {
            // The photo type name is passed to the dialog. Only a confirmed dialog adds its Photo,
            // at the end of the list.
            var dialog = new Vallevik.View.UpdateProductPhotoWindow(photoTypeName);
            dialog.Owner = View.StudioProductUpdateWindow.Current;
            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                this.Photos.Add(dialog.Photo);
            }
        }
        /// <summary>
        /// 保存修改或更新
        /// </summary>
        private void save()
        {
            // The checks run in order and stop at the first failure, which shows a message and
            // sends nothing. For example, with a range of 100–300 and a price of 350, the range
            // message appears and the photo count is never checked.
            if (PriceRange != null)
            {
                if (Price < product.MinimumPrice || Price > product.MaximumPrice)
                {
                    CalbeFen.TJMessageBox.Show(View.StudioProductUpdateWindow.Current, "提示", string.Format("价格应该在：{0}-{1}元之间", product.MinimumPrice, product.MaximumPrice));
                    return;
                }
            }
            if (photos.Count < 5)
            {
                CalbeFen.TJMessageBox.Show(View.StudioProductUpdateWindow.Current, "提示", "请至少提供5组照片");
                return;
            }
            // Reads the description straight from the product, since this view model has no
            // description field of its own. It needs at least 20 characters after trimming.
            if (string.IsNullOrEmpty(product.Description) || product.Description.Trim().Length < 20)
            {
                CalbeFen.TJMessageBox.Show(View.StudioProductUpdateWindow.Current, "提示", "产品描述不能少于20个字");
                return;
            }
            // The product's examples are replaced by the local list in its current order, so a
            // cover moved to index 0 is saved first.
            product.Examples.Clear();
            product.Examples.AddRange(Photos);
            // IsLoading turns true only once every check has passed. sale and unsale read it right
            // after save returns to tell whether a request was sent.
            IsLoading = true;
            product.Price = Price;
            Task.Factory.StartNew(() =>
            {
                var request = PhotoStudioService.SavePhotoStudioProduct(product, GlobalContext.Current.BasicParam);
                // The result is handled on the UI thread because it updates bound state and may
                // show a message box.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsLoading = false;
                    if (request.Success)
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(string.Empty, "closeStudioProduct");
                    }
                    else
                    {
                        CalbeFen.TJMessageBox.Show(View.StudioProductUpdateWindow.Current, "保存失败", request.Error.Message);
                    }
                }));
            });
        }
        /// <summary>
        /// 上架
        /// </summary>
        private void sale()
        {
            // Status is set before save; a save that its checks reject sends nothing, and the
            // status goes back.
            var status = product.Status;
            // Status 2 is the value this command sends with the save.
            product.Status = 2;
            save();
            if (!IsLoading) product.Status = status;
        }
        /// <summary>
        /// 下架
        /// </summary>
        private void unsale()
        {
            var result = CalbeFen.TJMessageBox.ShowConfirm(View.StudioProductUpdateWindow.Current, "确认", "确认下架产品?", null);
            if (result.HasValue && result.Value)
            {
                var status = product.Status;
                // Status 3 is sent only after the user confirms. Like sale, it is undone when
                // save's checks stop the request.
                product.Status = 3;
                save();
                if (!IsLoading) product.Status = status;
            }
        }

        private void removePhoto(StudioProductPhoto photo)
        {
            // Removing a photo that is not in the list does nothing.
            Photos.Remove(photo);
        }

        private void setFrontCover(StudioProductPhoto photo)
        {
            // Index 0 is the cover, so a photo already there needs no move.
            if (Photos.ElementAt(0) == photo)
            {
                return;
            }
            // Moving the photo to the front shifts the photos before it down by one. For example,
            // [A, B, C] with C chosen becomes [C, A, B].
            Photos.Remove(photo);
            Photos.Insert(0, photo);
        }
    }
}
