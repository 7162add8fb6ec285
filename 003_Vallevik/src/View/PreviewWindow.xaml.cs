/*
 * Shows an image in a pan-and-zoom panel with an InkCanvas laid over it for annotating with
 * freehand strokes, ellipses and text boxes. Commands arrive as MvvmLight Messenger messages, all
 * registered in the Loaded handler, so the lookup arrays and the step recorder exist before any
 * message is handled. Each drawing mode shares the same InkCanvas and StepRecorder, and mouse and
 * stroke events go to whichever mode is current; a null mode means the mouse pans the image
 * instead. Saving turns canvas content into an ImageTag whose positions and sizes are fractions of
 * the canvas size, and the "drawShaps" message rebuilds shapes from such a tag by multiplying
 * back.
 */
using GalaSoft.MvvmLight.Messaging;
using Vallevik.Component;
using Vallevik.ComponentMode;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Vallevik.Model.FileModel;
using Vallevik.ViewModel;
using System.Threading.Tasks;
using System.Threading;
using Vallevik.Helper;

namespace Vallevik.View
{
    /// <summary>
    /// PreviewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PreviewWindow : BaseWindow
    {
        /// <summary>
        /// Set in the constructor and cleared in the Closed handler, so it holds the newest open
        /// instance or null after that one closes.
        /// </summary>
        public static PreviewWindow Current;

        /// <summary>
        /// Null until the first left press on the image panel; panning does nothing before then.
        /// </summary>
        private Point? startPoint;
        private Point currentPoint;
        /// <summary>
        /// Index 0 is null and means pan mode; the other entries are drawing modes selected by
        /// index through the "SetComponentMode" message.
        /// </summary>
        private BaseComponentMode[] baseComponentModeList;
        private BaseComponentMode currentComponentMode;
        private Color[] colorList;
        private int[] thicknessList;
        /// <summary>
        /// One shared instance assigned to the canvas as its default, so changing its colour or
        /// width in place affects every stroke drawn afterwards.
        /// </summary>
        private DrawingAttributes drawingAttributes;
        /// <summary>
        /// Records the kind of each drawing step in order so Ctrl+Z can remove the matching last
        /// stroke or last child.
        /// </summary>
        private StepRecorder stepRecorder;

        public PreviewWindow()
        {
            // Assigned before InitializeComponent, so code reaching PreviewWindow.Current during
            // XAML loading already sees this instance.
            Current = this;

            InitializeComponent();

            this.Loaded += PreviewWindow_Loaded;
            this.Unloaded += PreviewWindow_Unloaded;
            this.KeyDown += PreviewWindow_KeyDown;
        }

        void PreviewWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Drops every message handler registered for this window, so messages sent later no
            // longer reach a window that has been unloaded.
            Messenger.Default.Unregister(this);
            inkCanvas.Strokes.StrokesChanged -= Strokes_StrokesChanged;
            this.KeyDown -= PreviewWindow_KeyDown;
            // Releases recorded steps; the field is then null, and Ctrl+Z after this would throw.
            stepRecorder.ClearAll();
            stepRecorder = null;
        }
        void PreviewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            inkCanvas.Strokes.StrokesChanged += Strokes_StrokesChanged;
            stepRecorder = new StepRecorder();
            // Pen widths chosen by index through "SetThickness"; index 0 gives the starting width
            // of 3.
            thicknessList = new int[] { 3, 5, 10 };
            // Every drawing mode gets the same canvas and recorder, so undo sees steps from all
            // modes in one sequence.
            baseComponentModeList = new BaseComponentMode[] 
            {
                null,
                new LineComponentMode(){ _InkCanvas = inkCanvas ,_StepRecorder=stepRecorder},
                new EllipseComponentMode(){ _InkCanvas = inkCanvas ,_StepRecorder=stepRecorder},
                new TextBlockComponentMode(){ _InkCanvas = inkCanvas ,_StepRecorder=stepRecorder}
            };
            // Pen colours chosen by index through "SetColor"; index 0 (red) is the starting
            // colour.
            colorList = new Color[]
            {
                Colors.Red,
                Color.FromRgb(2,134,219),
                Color.FromRgb(3,204,0),
                Colors.White,
                Color.FromRgb(70,70,70),
            };
            // Starts in pan mode, where the mouse moves the image rather than drawing.
            currentComponentMode = baseComponentModeList[0];
            drawingAttributes = new DrawingAttributes() { Color = colorList[0], Width = thicknessList[0], Height = thicknessList[0] };
            inkCanvas.DefaultDrawingAttributes = drawingAttributes;
            #region 消息处理
            //设置组件模式
            Messenger.Default.Register<int>(this, "SetComponentMode", (i) =>
            {
                // An index outside 0 to 3 throws here because the array is indexed directly.
                currentComponentMode = baseComponentModeList[i];
                if (currentComponentMode != null)
                {
                    currentComponentMode.OnActivated();
                }
                else
                {
                    // When index 0 selects pan mode, OnActivated is called on the entry at index 2
                    // instead of on a mode.
                    baseComponentModeList[2].OnActivated();
                }
            });
            //设置颜色
            Messenger.Default.Register<int>(this, "SetColor", (i) =>
            {

                // Mutates the shared attributes object, so only strokes drawn after this take the
                // new colour.
                drawingAttributes.Color = colorList[i];
            });
            //设置笔锋
            Messenger.Default.Register<int>(this, "SetThickness", (i) =>
            {

                // Width and height are kept equal so the pen tip stays round.
                drawingAttributes.Width = drawingAttributes.Height = thicknessList[i];
            });
            //关闭窗口
            Messenger.Default.Register<object>(this, "closePreview", (p) =>
                {
                    Close();
                });
            //刷新预览
            Messenger.Default.Register<object>(this, "refreshPreview", (p) =>
            {
                // Marshals to the UI thread because the sender may post this message from another
                // thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.previewImg.Refresh();
                    }));

            });
            //初始化图片转换组件
            Messenger.Default.Register<object>(this, "initTransform", (p) =>
                {
                    InitPreviewTransform();
                });

            //绘制图形
            Messenger.Default.Register<ImageTag>(this, "drawShaps", (tag) =>
            {
                // Runs on the canvas dispatcher, so ActualWidth and ActualHeight are read when
                // this action runs, not when the message was sent.
                inkCanvas.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (tag != null)
                    {
                        // Each saved line becomes one stroke; points are rebuilt by scaling
                        // fractions, e.g. XRate 0.31 on a 400-wide canvas gives X 124.
                        foreach (var lineData in tag.Lines)
                        {
                            // A fresh attributes object per stroke keeps restored strokes
                            // independent of the shared pen settings.
                            DrawingAttributes drawingAttributes = new DrawingAttributes();
                            drawingAttributes.Color = Color.FromRgb(lineData.R, lineData.G, lineData.B);
                            drawingAttributes.Height = drawingAttributes.Width = lineData.Thickness;
                            drawingAttributes.FitToCurve = true;
                            StylusPointCollection stylusPointCollection = new StylusPointCollection();
                            // The loop length comes from XRate, and YRate is read at the same
                            // index.
                            for (int i = 0; i < lineData.XRate.Count; i++)
                            {
                                stylusPointCollection.Add(new StylusPoint(inkCanvas.ActualWidth * lineData.XRate[i], inkCanvas.ActualHeight * lineData.YRate[i]));
                            }

                            Stroke stroke = new Stroke(stylusPointCollection, drawingAttributes);
                            inkCanvas.Strokes.Add(stroke);
                        }

                        foreach (var ellipseData in tag.Ellipses)
                        {
                            Ellipse ellipse = new Ellipse();
                            ellipse.Width = inkCanvas.ActualWidth * ellipseData.WidthRate;
                            ellipse.Height = inkCanvas.ActualHeight * ellipseData.HeightRate;
                            ellipse.StrokeThickness = ellipseData.Thickness;
                            ellipse.Stroke = new SolidColorBrush(Color.FromRgb(ellipseData.R, ellipseData.G, ellipseData.B));
                            // Only the edges that were set when saving are restored; an edge left
                            // unset keeps the canvas default.
                            if (ellipseData.LeftRate != null)
                            {
                                ellipse.SetValue(InkCanvas.LeftProperty, inkCanvas.ActualWidth * ellipseData.LeftRate);
                            }
                            if (ellipseData.RightRate != null)
                            {
                                ellipse.SetValue(InkCanvas.RightProperty, inkCanvas.ActualWidth * ellipseData.RightRate);
                            }
                            if (ellipseData.TopRate != null)
                            {
                                ellipse.SetValue(InkCanvas.TopProperty, inkCanvas.ActualHeight * ellipseData.TopRate);
                            }
                            if (ellipseData.BottomRate != null)
                            {
                                ellipse.SetValue(InkCanvas.BottomProperty, inkCanvas.ActualHeight * ellipseData.BottomRate);
                            }
                            inkCanvas.Children.Add(ellipse);
                        }
                        foreach (var tb in tag.TextBlocks)
                        {
                            // Restored text is read-only with no border and a transparent
                            // background, at a fixed font size of 16.
                            TextBox txt = new TextBox()
                            {
                                Foreground = new SolidColorBrush(Color.FromRgb(tb.R, tb.G, tb.B)),
                                Text = tb.Text,
                                FontSize = 16,
                                IsReadOnly = true,
                                BorderThickness=new Thickness(0),
                                Background= new SolidColorBrush(Colors.Transparent)
                            };
                            if (tb.LeftRate != null)
                            {
                                txt.SetValue(InkCanvas.LeftProperty, inkCanvas.ActualWidth * tb.LeftRate);
                            }
                            if (tb.TopRate != null)
                            {
                                txt.SetValue(InkCanvas.TopProperty, inkCanvas.ActualHeight * tb.TopRate);
                            }
                            inkCanvas.Children.Add(txt);
                        }
                    }
                }));
            });

            //清除画布
            Messenger.Default.Register<object>(this, "clearInkCanvas", p =>
                {
                    // Clears the recorder together with both strokes and children, so undo never
                    // points at content that is gone.
                    inkCanvas.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            stepRecorder.ClearAll();
                            inkCanvas.Strokes.Clear();
                            inkCanvas.Children.Clear();

                        }));
                });

            //显示保存的提示信息
            Messenger.Default.Register<object>(this, "showSave", p =>
            {
                border_ShowSave.Visibility = Visibility.Visible;
                // The wait runs on a background task so the UI thread stays free; the hide must go
                // back through the dispatcher because the border belongs to the UI thread.
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(1500);
                    border_ShowSave.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        border_ShowSave.Visibility = Visibility.Collapsed;
                    }));
                });
            });

            #endregion

        }

        /// <summary>
        /// 初始化预览图缩放
        /// </summary>
        private void InitPreviewTransform()
        {
            // Invoke runs synchronously on the UI thread, so the "initTransform" message can come
            // from any thread and returns after the reset.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Scale 1 and translation 0 show the image at its fitted size with no offset.
                this.previewImg_sts.ScaleX = this.previewImg_sts.ScaleY = 1;
                this.previewImg_tts.X = this.previewImg_tts.Y = 0;
            }));
        }

        void PreviewWindow_KeyDown(object sender, KeyEventArgs e)
        {
            //按键盘 Ctrl键+z键进行步骤回退操作
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.Z))
            {
                // Get returns the kind of the most recent step or null when there is none; the
                // matching collection then loses its last item.
                var obj = stepRecorder.Get();
                if (obj != null)
                {
                    if (obj == StepRecorder.RecordType.FrameworkElement)
                    {
                        // The count checks keep undo from throwing when the recorder and canvas no
                        // longer match.
                        if (inkCanvas.Children.Count > 0)
                        {
                            inkCanvas.Children.RemoveAt(inkCanvas.Children.Count - 1);
                        }
                    }
                    else if (obj == StepRecorder.RecordType.Stroke)
                    {
                        if (inkCanvas.Strokes.Count > 0)
                        {
                            inkCanvas.Strokes.RemoveAt(inkCanvas.Strokes.Count - 1);
                        }
                    }
                }
            }
        }

        #region 图片拖动与缩放
        private void grid_ImgPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the press point; the move handler uses it as the base for the next delta.
            startPoint = e.GetPosition(grid_ImgPanel);
        }

        private void grid_ImgPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Pans only while the left button is held and no drawing mode is active, so drawing
            // and panning never happen together.
            if (startPoint != null && e.LeftButton == MouseButtonState.Pressed && currentComponentMode == null)
            {
                currentPoint = e.GetPosition(grid_ImgPanel);
                // Adds the movement since the last event, e.g. from X 100 to X 110 shifts the
                // image by 10.
                previewImg_tts.X += currentPoint.X - startPoint.Value.X;
                previewImg_tts.Y += currentPoint.Y - startPoint.Value.Y;
                // Moving the base point to the current point makes each delta incremental rather
                // than measured from the original press.
                startPoint = currentPoint;
            }
        }

        private void grid_ImgPanel_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Zooms about the panel centre, not about the mouse position.
            previewImg_sts.CenterX = grid_ImgPanel.ActualWidth / 2;
            previewImg_sts.CenterY = grid_ImgPanel.ActualHeight / 2;
            // One standard wheel notch (delta 120) changes the scale by 0.12.
            double delta = e.Delta * 0.001;
            previewImg_sts.ScaleX += delta;
            previewImg_sts.ScaleY += delta;
            if (previewImg_sts.ScaleX > 4)
            {
                // Scale is capped at 4 times.
                previewImg_sts.ScaleX = previewImg_sts.ScaleY = 4;
            }
            else if (previewImg_sts.ScaleX < 1)
            {
                // Below 1 the scale snaps back to 1 and the pan offset is reset so the image sits
                // in its original place.
                previewImg_sts.ScaleX = previewImg_sts.ScaleY = 1;
                previewImg_tts.X = previewImg_tts.Y = 0;
            }
        }
        #endregion

        #region 画布事件
        private void inkCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (currentComponentMode == null)
            {
                return;
            }
            currentComponentMode.OnMouseLeftDown(e.GetPosition(inkCanvas));
        }

        private void inkCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (currentComponentMode == null)
            {
                return;
            }
            currentComponentMode.OnMouseMove(e.LeftButton, e.GetPosition(inkCanvas));
        }

        private void inkCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (currentComponentMode == null)
            {
                return;
            }
            currentComponentMode.OnMouseLeftUp();
        }

        private void Strokes_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            if (currentComponentMode == null)
            {
                return;
            }
            currentComponentMode.OnStrokesChanged(e);
        }
        #endregion

        #region 按钮事件
        private void btn_11size_Click(object sender, RoutedEventArgs e)
        {
            InitPreviewTransform();
        }

        private void btn_zoomIn_Click(object sender, RoutedEventArgs e)
        {
            previewImg_sts.CenterX = grid_ImgPanel.ActualWidth / 2;
            previewImg_sts.CenterY = grid_ImgPanel.ActualHeight / 2;
            // Each click adds a full step of 1, e.g. 3.5 becomes 4.5 and is then clamped to 4.
            previewImg_sts.ScaleX += 1;
            previewImg_sts.ScaleY += 1;
            if (previewImg_sts.ScaleX > 4)
            {
                previewImg_sts.ScaleX = previewImg_sts.ScaleY = 4;
            }
        }

        private void btn_zoomOut_Click(object sender, RoutedEventArgs e)
        {
            previewImg_sts.CenterX = grid_ImgPanel.ActualWidth / 2;
            previewImg_sts.CenterY = grid_ImgPanel.ActualHeight / 2;
            // Each click removes 1, e.g. 1.5 becomes 0.5 and is then clamped to 1; the pan offset
            // is left as it is.
            previewImg_sts.ScaleX -= 1;
            previewImg_sts.ScaleY -= 1;
            if (previewImg_sts.ScaleX < 1)
            {
                previewImg_sts.ScaleX = previewImg_sts.ScaleY = 1;
            }
        }

        private void previewImg_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the canvas the same size as the displayed image so saved fractions relate to
            // the image itself.
            inkCanvas.Width = e.NewSize.Width;
            inkCanvas.Height = e.NewSize.Height;
        }

        /// <summary>
        /// 保存图片编辑内容
        /// </summary>
        private void btn_saveEdit_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved when the canvas has no strokes and no children.
            if (inkCanvas.Strokes.Count == 0 && inkCanvas.Children.Count == 0)
            {
                return;
            }

            ImageTag tag = new ImageTag();
            double canvasWidth = inkCanvas.ActualWidth;
            double canvasHeight = inkCanvas.ActualHeight;

            foreach (Stroke stroke in inkCanvas.Strokes)
            {
                LineData lineData = new LineData();
                lineData.Thickness = stroke.DrawingAttributes.Width;
                lineData.R = stroke.DrawingAttributes.Color.R;
                lineData.G = stroke.DrawingAttributes.Color.G;
                lineData.B = stroke.DrawingAttributes.Color.B;
                foreach (StylusPoint point in stroke.StylusPoints)
                {
                    // Coordinates are stored as fractions rounded to two decimals, e.g. X 123 on a
                    // 400-wide canvas gives 0.3075, stored as 0.31.
                    lineData.XRate.Add(Math.Round(point.X / canvasWidth, 2));
                    lineData.YRate.Add(Math.Round(point.Y / canvasHeight, 2));
                }
                tag.Lines.Add(lineData);
            }

            foreach (object child in inkCanvas.Children)
            {
                // Children are matched by type; anything other than an Ellipse or TextBox is
                // skipped.
                Ellipse ellipse = child as Ellipse;
                if (ellipse != null)
                {
                    EllipseData ellipseData = new EllipseData();
                    // The cast result is used directly, so an ellipse stroke that is not a solid
                    // colour brush would throw here.
                    SolidColorBrush brush = ellipse.Stroke as SolidColorBrush;
                    ellipseData.R = brush.Color.R;
                    ellipseData.G = brush.Color.G;
                    ellipseData.B = brush.Color.B;
                    ellipseData.Thickness = ellipse.StrokeThickness;
                    ellipseData.WidthRate = Math.Round(ellipse.ActualWidth / canvasWidth, 2);
                    ellipseData.HeightRate = Math.Round(ellipse.ActualHeight / canvasHeight, 2);
                    // InkCanvas edge properties are NaN when unset, so only the edges actually set
                    // become non-null fractions.
                    double left = (double)ellipse.GetValue(InkCanvas.LeftProperty);
                    double right = (double)ellipse.GetValue(InkCanvas.RightProperty);
                    double top = (double)ellipse.GetValue(InkCanvas.TopProperty);
                    double bottom = (double)ellipse.GetValue(InkCanvas.BottomProperty);
                    if (!double.IsNaN(left))
                    {
                        ellipseData.LeftRate = Math.Round(left / canvasWidth, 2);
                    }
                    if (!double.IsNaN(top))
                    {
                        ellipseData.TopRate = Math.Round(top / canvasHeight, 2);
                    }
                    if (!double.IsNaN(right))
                    {
                        ellipseData.RightRate = Math.Round(right / canvasWidth, 2);
                    }
                    if (!double.IsNaN(bottom))
                    {
                        ellipseData.BottomRate = Math.Round(bottom / canvasHeight, 2);
                    }
                    tag.Ellipses.Add(ellipseData);
                    // Skips the TextBox check once the child has been handled as an ellipse.
                    continue;
                }

                TextBox txt = child as TextBox;
                if (txt != null)
                {
                    TextBlockData textData = new TextBlockData();
                    // Font size is not saved; the restore path always uses size 16.
                    SolidColorBrush brush = txt.Foreground as SolidColorBrush;
                    textData.R = brush.Color.R;
                    textData.G = brush.Color.G;
                    textData.B = brush.Color.B;
                    textData.Text = txt.Text;
                    double left = (double)txt.GetValue(InkCanvas.LeftProperty);
                    double top = (double)txt.GetValue(InkCanvas.TopProperty);
                    if (!double.IsNaN(left))
                    {
                        textData.LeftRate = Math.Round(left / canvasWidth, 2);
                    }
                    if (!double.IsNaN(top))
                    {
                        textData.TopRate = Math.Round(top / canvasHeight, 2);
                    }
                    tag.TextBlocks.Add(textData);
                }
            }

            // Hands the finished tag to the preview view model to save.
            GlobalContext.Current.VM.Preview.SaveImageEdit(tag);
        }
        #endregion

        #region 关闭事件
        private void BaseWindow_Closed(object sender, EventArgs e)
        {
            // Clears the static reference so code using Current does not reach a closed window.
            Current = null;
        }
        #endregion
    }
}
