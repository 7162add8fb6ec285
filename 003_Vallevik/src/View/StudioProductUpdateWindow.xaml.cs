using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;

namespace Vallevik.View
{
    /// <summary>
    /// Edits a product: price, description, sample pairs, on and off sale. Closes with true once
    /// saved ("closeStudioProduct"), so the product list reloads.
    /// </summary>
    public partial class StudioProductUpdateWindow : BaseWindow
    {
        public static StudioProductUpdateWindow Current;

        public StudioProductUpdateWindow()
        {
            Current = this;
            InitializeComponent();
            Owner = MainWindow.Current;
            Messenger.Default.Register<string>(this, "closeStudioProduct", p => Dispatcher.BeginInvoke(new Action(() => DialogResult = true)));
            Closed += (s, e) => Messenger.Default.Unregister(this);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
