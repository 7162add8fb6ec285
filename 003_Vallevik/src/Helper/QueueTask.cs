/*
 * Pairs an action that takes one object with an object field, Param.
 */
using System;

namespace Vallevik.Helper
{
    public class QueueTask
    {
        public object Param;
        public Action<object> CurrentTask;
    }
}
