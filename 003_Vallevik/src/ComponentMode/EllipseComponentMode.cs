/*
 * Draws an outlined ellipse by dragging. Left-down adds an ellipse at the press point in the
 * canvas's current ink colour and width and records one FrameworkElement step. Moves with the
 * button held stretch it between the press point and the pointer, and left-up ends the drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Vallevik.ComponentMode
{
    public class EllipseComponentMode : BaseComponentMode
    {
        private Ellipse ellipse;

        Point startPoint;

        /// <summary>
        /// Needs _InkCanvas and _StepRecorder to be set, since both are used without a check.
        /// </summary>
        public override void OnMouseLeftDown(Point point)
        {
            ellipse = new Ellipse()
            {
                StrokeThickness = _InkCanvas.DefaultDrawingAttributes.Width,
                Stroke = new SolidColorBrush(_InkCanvas.DefaultDrawingAttributes.Color)
            };

            InkCanvas.SetLeft(ellipse, point.X);
            InkCanvas.SetTop(ellipse, point.Y);
            _InkCanvas.Children.Add(ellipse);
            startPoint = point;

            _StepRecorder.Add(StepRecorder.RecordType.FrameworkElement);
        }

        public override void OnMouseMove(MouseButtonState mouseButtonState, Point point)
        {
            if (mouseButtonState == MouseButtonState.Pressed && ellipse != null)
            {
                // Dragging left of the start anchors the right edge instead of the left. Example:
                // start X 100 on a 500-wide canvas, pointer at 60: Left is cleared, Right becomes
                // 400 and Width 40, so the ellipse spans 60 to 100.
                if (point.X < startPoint.X)
                {
                    ellipse.ClearValue(InkCanvas.LeftProperty);
                    InkCanvas.SetRight(ellipse, _InkCanvas.ActualWidth - startPoint.X);
                }
                else
                {
                    ellipse.ClearValue(InkCanvas.RightProperty);
                    InkCanvas.SetLeft(ellipse, startPoint.X);
                }

                ellipse.Width = Math.Abs(point.X - startPoint.X);

                // Same anchoring vertically: above the start, the Bottom offset from the canvas
                // height replaces Top.
                if (point.Y < startPoint.Y)
                {
                    ellipse.ClearValue(InkCanvas.TopProperty);
                    InkCanvas.SetBottom(ellipse, _InkCanvas.ActualHeight - startPoint.Y);
                }
                else
                {
                    ellipse.ClearValue(InkCanvas.BottomProperty);
                    InkCanvas.SetTop(ellipse, startPoint.Y);
                }

                ellipse.Height = Math.Abs(point.Y - startPoint.Y);
            }
        }

        public override void OnMouseLeftUp()
        {
            // Dropping the reference makes later moves leave the finished ellipse alone; it stays
            // on the canvas.
            ellipse = null;
        }

        public override void OnMouseLeave()
        {
            base.OnMouseLeave();
        }
    }
}
