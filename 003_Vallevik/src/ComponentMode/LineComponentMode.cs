/*
 * Freehand pen mode. Activation switches the canvas to ink with a forced cross cursor, and every
 * stroke the canvas adds is recorded as one Stroke step.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;

namespace Vallevik.ComponentMode
{
   public class LineComponentMode : BaseComponentMode
    {
       public override void OnActivated()
       {
           if (_InkCanvas != null)
           {
               _InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
               _InkCanvas.Cursor = Cursors.Cross;
               _InkCanvas.ForceCursor = true;
           }
       }

       public override void OnStrokesChanged(StrokeCollectionChangedEventArgs e)
       {
           if (e.Added != null && e.Added.Count > 0 && _StepRecorder!=null)
           {
               // One record per stroke, so a change that adds three strokes pushes three steps.
               foreach (Stroke item in e.Added)
               {
                   _StepRecorder.Add(StepRecorder.RecordType.Stroke);
               }
           }
       }
    }
}
