/*
 * Base for the canvas drawing modes. The caller sets the InkCanvas and StepRecorder, calls
 * OnActivated when the mode is chosen, and then forwards mouse and stroke events to the hooks,
 * which do nothing here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;

namespace Vallevik.ComponentMode
{
    public class BaseComponentMode
    {
        public InkCanvas _InkCanvas{ get; set; }

        public StepRecorder _StepRecorder { get; set; }

        /// <summary>
        /// Default activation shows a plain arrow cursor and turns off canvas editing, so the
        /// canvas collects no ink while this mode is active.
        /// </summary>
        public virtual void OnActivated()
        {
            if (_InkCanvas != null)
            {
                _InkCanvas.Cursor = Cursors.Arrow;
                _InkCanvas.ForceCursor = false;
                _InkCanvas.EditingMode = InkCanvasEditingMode.None;
            }
        }

        public virtual void OnMouseLeftDown(Point point)
        {

        }

        public virtual void OnMouseMove(MouseButtonState mouseButtonState, Point point)
        {

        }

        public virtual void OnMouseLeftUp()
        {

        }

        public virtual void OnMouseLeave()
        {

        }

        public virtual void OnStrokesChanged(StrokeCollectionChangedEventArgs e)
        {

        }
    }
}
