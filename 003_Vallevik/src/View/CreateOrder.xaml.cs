/*
 * Window for sending an order in three steps, driven by CreateOrderViewModel. The constructor
 * resets the studio fields, and the overload for a studio's page then fills them. Messenger tokens
 * let the view model close the window, change its height and open a studio's details. StepChanged
 * maps StepIndex and StudioPanelIndex to which step panel, buttons and studio list are visible. It
 * runs once at Loaded and then on each change of those properties. Closing removes the handler and
 * every Messenger registration of this window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Vallevik.Model;
using Vallevik.Services;
using Vallevik.ViewModel;

namespace Vallevik.View
{
    /// <summary>
    /// 派单 in three steps: the files, the requirements, the studio and the summary.
    /// </summary>
    public partial class CreateOrder : BaseWindow
    {
        public static CreateOrder Current;
        private readonly CreateOrderViewModel vm;

        /// <summary>
        /// An order to the studio of the studio page, for its product's photo type and price.
        /// </summary>
        public CreateOrder(long studioId, string studioName, int photoTypeId, double price, bool isTry) : this()
        {
            // The parameterless constructor has already reset these fields, so the studio values
            // set here are the ones kept.
            vm.StudioId = studioId;
            vm.StudioName = studioName;
            vm.DefaultPhotoTypeId = photoTypeId;
            vm.DefaultPrice = price;
            vm.IsTry = isTry;
        }

        /// <summary>
        /// A new order (派单), or the returned order CreateOrderVM.SetRefuseOrder was given; the
        /// studio is chosen in step 3.
        /// </summary>
        public CreateOrder()
        {
            Current = this;
            InitializeComponent();
            vm = (CreateOrderViewModel)DataContext;
            // Reset on every open, so a new order starts with no studio and no default type, price
            // or trial flag.
            vm.StudioId = 0;
            vm.StudioName = string.Empty;
            vm.DefaultPhotoTypeId = null;
            vm.DefaultPrice = null;
            vm.IsTry = false;
            step1.Owner = this;
            step1.CanPreview = true;
            // Files chosen in step 1 are limited to GlobalContext.MaxImageSize, and their preview
            // opens over this window.
            step1.MaxFileSize = GlobalContext.MaxImageSize;
            Messenger.Default.Register<string>(this, "closeCreateOrder", p => Dispatcher.BeginInvoke(new Action(Close)));
            Messenger.Default.Register<double>(this, "changeHeight", height => Dispatcher.BeginInvoke(new Action(() => Height = height)));
            Messenger.Default.Register<StudioSimpleInfo>(this, "openStudioDetail", studio =>
            {
                // The studio's info is fetched synchronously in the message handler. A failed
                // fetch opens nothing and shows no message.
                var info = PhotoStudioService.GetSimpleInfo(studio.Id, GlobalContext.Current.BasicParam);
                if (info.Success)
                {
                    GlobalContext.Current.VM.StudioVM.StudioSimpleInfo = info.Result;
                    new StudioInfo { Owner = this }.ShowDialog();
                }
            });
            vm.PropertyChanged += StepChanged;
            Closed += (s, e) =>
            {
                vm.PropertyChanged -= StepChanged;
                Messenger.Default.Unregister(this);
            };
            Loaded += (s, e) =>
            {
                vm.LoadCommand.Execute(null);
                // Applies the visibility of the starting step at once, because no StepIndex change
                // may be raised before the user acts.
                StepChanged(vm, new PropertyChangedEventArgs("StepIndex"));
            };
        }

        private void StepChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only step and studio-panel changes affect what is shown, and every other property is
            // ignored.
            if (e.PropertyName != "StepIndex" && e.PropertyName != "StudioPanelIndex")
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // At StepIndex 2, step2 and Next are visible and Create is hidden. At 3, step3 and
                // Create show and Next is hidden.
                step1.Visibility = vm.StepIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
                step2.Visibility = vm.StepIndex == 2 ? Visibility.Visible : Visibility.Collapsed;
                step3.Visibility = vm.StepIndex == 3 ? Visibility.Visible : Visibility.Collapsed;
                btn_next.Visibility = vm.StepIndex < 3 ? Visibility.Visible : Visibility.Collapsed;
                btn_create.Visibility = vm.StepIndex == 3 ? Visibility.Visible : Visibility.Collapsed;
                // The cancel-order button shows only for a returned order being sent again.
                btn_cancelOrder.Visibility = vm.IsRefuseOrder ? Visibility.Visible : Visibility.Collapsed;
                // Panel 1 shows the recommended studios and panel 2 the favourites. Any other
                // value hides both.
                recommendList.Visibility = vm.StudioPanelIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
                favoriteList.Visibility = vm.StudioPanelIndex == 2 ? Visibility.Visible : Visibility.Collapsed;
            }));
        }
    }
}
