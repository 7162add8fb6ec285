/*
 * Code-behind for the transmission window. The view model's PanelIndex decides which of the two
 * job lists is visible. The cancel and retry buttons read the Job from their Tag and pick the
 * upload or download command from its Type. Closing detaches the PropertyChanged handler and
 * clears GlobalContext's TransmissionWindowStatus.
 */
using System.ComponentModel;
using System.Windows;
using Vallevik.Storage;
using Vallevik.ViewModel;

namespace Vallevik.View
{
    /// <summary>
    /// The upload and download jobs, with cancel and retry; one at a time (TransmissionWindowStatus).
    /// </summary>
    public partial class TransmissionWindow : BaseWindow
    {
        public static TransmissionWindow Current;
        /// <summary>
        /// Taken from the DataContext that InitializeComponent set; the constructor and the click
        /// handlers depend on it being a TransmissionViewModel.
        /// </summary>
        private readonly TransmissionViewModel vm;

        public TransmissionWindow()
        {
            Current = this;
            InitializeComponent();
            Owner = MainWindow.Current;
            vm = (TransmissionViewModel)DataContext;
            vm.PropertyChanged += PanelChanged;
            // Runs the handler once by hand, so the visibility matches PanelIndex before any
            // change is raised.
            PanelChanged(vm, new PropertyChangedEventArgs("PanelIndex"));
            Closed += (s, e) =>
            {
                vm.PropertyChanged -= PanelChanged;
                // Clears the flag so another transmission window can be opened after this one.
                GlobalContext.Current.TransmissionWindowStatus = false;
            };
        }

        private void PanelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PanelIndex")
            {
                // PanelIndex 1 shows only the upload list, 2 only the download list, and any other
                // value hides both.
                uploadList.Visibility = vm.PanelIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
                downloadList.Visibility = vm.PanelIndex == 2 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its Job in Tag.
            var job = (Job)((FrameworkElement)sender).Tag;
            (job.Type == StorageType.Upload ? vm.CancelUpCommand : vm.CancelDwCommand).Execute(job);
        }

        private void btn_retry_Click(object sender, RoutedEventArgs e)
        {
            var job = (Job)((FrameworkElement)sender).Tag;
            (job.Type == StorageType.Upload ? vm.TryUpCommand : vm.TryDwCommand).Execute(job);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
