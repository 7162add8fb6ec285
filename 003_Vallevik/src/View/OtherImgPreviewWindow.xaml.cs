/*
 * Code-behind for a preview window that pans and zooms an image through a scale transform
 * (previewImg_sts) and a translate transform (previewImg_tts). While loaded, the window listens on
 * the default MVVM Light messenger for three tokens. One closes the window, one refreshes the
 * image, and one resets both transforms; unloading drops every registration. Dragging with the
 * left button adds the mouse movement to the translation. The wheel and the zoom buttons change
 * the scale around the panel's centre, and both keep it between 1 and 4.
 */
using System;
using Vallevik.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Vallevik.Storage;

namespace Vallevik.View
{
    /// <summary>
    /// OtherImgPreviewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OtherImgPreviewWindow : BaseWindow
    {
        /// <summary>
        /// Set to the most recently constructed instance and never cleared here, so it can still
        /// point at a window that has closed.
        /// </summary>
        public static OtherImgPreviewWindow Current;
        public OtherImgPreviewWindow()
        {
            Current = this;
            InitializeComponent();
            this.Loaded += PreviewWindow_Loaded;
            this.Unloaded += PreviewWindow_Unloaded;
        }

        private void PreviewWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes every messenger registration for this window, so a closed window stops
            // reacting to the three tokens.
            Messenger.Default.Unregister(this);
        }

        private void PreviewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<object>(this, "closeOtherPreview", p => this.Close());
            Messenger.Default.Register<object>(this, "refreshOtherPreview", p =>
            {
                // The refresh is queued on the window's dispatcher because the message handler
                // runs on whatever thread sent the message.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    previewImg.Refresh();

                }));
            });
            Messenger.Default.Register<object>(this, "initOtherTransform", p =>
            {
                InitPreviewTransform();
            });

        }



        private void InitPreviewTransform()
        {
            // Invoke runs synchronously on the UI thread, so the reset has finished by the time a
            // caller on any thread returns.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.previewImg_sts.ScaleX = previewImg_sts.ScaleY = 1;
                previewImg_tts.X = previewImg_tts.Y = 0;
            }));
        }
        /// <summary>
        /// Last mouse position in grid_ImgPanel coordinates; each move adds only the change since
        /// this point and then advances it.
        /// </summary>
        Point startPoint;
        Point currentPoint;
        private void grid_ImgPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(this.grid_ImgPanel);
        }

        private void grid_ImgPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                currentPoint = e.GetPosition(this.grid_ImgPanel);
                // Example: a move from (10,10) to (15,8) shifts the image by (+5,-2).
                this.previewImg_tts.X += (currentPoint.X - startPoint.X);
                this.previewImg_tts.Y += (currentPoint.Y - startPoint.Y);
                startPoint = currentPoint;
            }
        }

        private void grid_ImgPanel_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.previewImg_sts.CenterX = this.grid_ImgPanel.ActualWidth / 2.0;
            this.previewImg_sts.CenterY = this.grid_ImgPanel.ActualHeight / 2.0;
            // A standard wheel notch reports a Delta of 120, so one notch changes the scale by
            // 0.12.
            var speed = e.Delta * 0.001;
            this.previewImg_sts.ScaleX += speed;
            this.previewImg_sts.ScaleY += speed;
            // Only ScaleX is checked because both axes always receive the same step; dropping
            // below 1 also clears the pan, so the unzoomed image returns to its origin.
            if (this.previewImg_sts.ScaleX > 4)
            {
                this.previewImg_sts.ScaleX = this.previewImg_sts.ScaleY = 4;
            }
            else if (this.previewImg_sts.ScaleX < 1)
            {
                this.previewImg_sts.ScaleX = this.previewImg_sts.ScaleY = 1;
                this.previewImg_tts.X = this.previewImg_tts.Y = 0;
            }
        }

        private void btn_11size_Click(object sender, RoutedEventArgs e)
        {
            InitPreviewTransform();
        }

        private void btn_zoomIn_Click(object sender, RoutedEventArgs e)
        {
            this.previewImg_sts.CenterX = this.grid_ImgPanel.ActualWidth / 2.0;
            this.previewImg_sts.CenterY = this.grid_ImgPanel.ActualHeight / 2.0;
            // Buttons step by a whole unit, so starting from 1 the scale goes 2, 3, 4 and then
            // stays at 4.
            this.previewImg_sts.ScaleX += 1;
            this.previewImg_sts.ScaleY += 1;

            if (this.previewImg_sts.ScaleX > 4)
            {
                this.previewImg_sts.ScaleX = this.previewImg_sts.ScaleY = 4;
            }
        }

        private void btn_zoomOut_Click(object sender, RoutedEventArgs e)
        {
            this.previewImg_sts.CenterX = this.grid_ImgPanel.ActualWidth / 2.0;
            this.previewImg_sts.CenterY = this.grid_ImgPanel.ActualHeight / 2.0;
            this.previewImg_sts.ScaleX -= 1;
            this.previewImg_sts.ScaleY -= 1;
            // Unlike the wheel handler, clamping at 1 here leaves the pan offset unchanged.
            if (this.previewImg_sts.ScaleX < 1)
            {
                this.previewImg_sts.ScaleX = this.previewImg_sts.ScaleY = 1;
            }
        }
    }
}
