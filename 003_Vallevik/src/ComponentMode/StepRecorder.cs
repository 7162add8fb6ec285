/*
 * Last-in-first-out log of the kinds of drawing steps added, so the kind of the newest step comes
 * back first.
 */
using System.Collections.Generic;

namespace Vallevik.ComponentMode
{
 public   class StepRecorder
    {
        private Stack<RecordType> StepList;

        public StepRecorder()
        {
            StepList = new Stack<RecordType>();
        }

        public void Add(RecordType type)
        {
            StepList.Push(type);   
        }

        public RecordType? Get()
        {
            try
            {
                // Pop throws on an empty stack; the catch turns that into a null result.
                return StepList.Pop();
            }
            catch
            {
                return null;
            }
            
        }

        public void ClearAll()
        {
            StepList.Clear();
        }

      public   enum RecordType
        {
            Stroke=1,
            FrameworkElement=2
        }

    }
}
