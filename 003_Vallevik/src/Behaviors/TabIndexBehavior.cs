/*
 * Keeps one list, shared by every instance, of the tab-stop controls this behavior is attached to,
 * each tagged with its DisplayIndex, and on Tab moves focus to the listed control whose tag is one
 * higher. Attaching adds a control to that list and detaching takes it out. The static members
 * read the highest index or prune the list from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Vallevik.Behaviors
{
    /// <summary>
    /// On Tab, moves focus to the attached control whose DisplayIndex is one higher.
    /// </summary>
    public class TabIndexBehavior : Behavior<Control>
    {
        /// <summary>
        /// Read only once, in OnAttached, and copied into the control's Tag, so changing it after
        /// attachment does not move the control in the order.
        /// </summary>
        public static readonly DependencyProperty DisplayIndexProperty =
            DependencyProperty.Register("DisplayIndex", typeof(int), typeof(TabIndexBehavior), new PropertyMetadata(0));

        public int DisplayIndex
        {
            get { return (int)GetValue(DisplayIndexProperty); }
            set { SetValue(DisplayIndexProperty, value); }
        }

        /// <summary>
        /// Static, so controls attached in different windows share one order and can be found from
        /// one another by index.
        /// </summary>
        private static IList<Control> FocusList;

        static TabIndexBehavior()
        {
            FocusList = new List<Control>();
        }


        #region 静态方法

        public static int CurrentIndex
        {
            // Highest tag among the listed controls, or 0 for an empty list; with tags 1, 2 and 5
            // it returns 5.
            get
            {
                if (FocusList.Count() != 0)
                {
                    return FocusList.Max(c => Convert.ToInt32(c.Tag));
                }
                return 0;
            }
        }


        /// <summary>
        /// 移除元素
        /// </summary>
        /// <param name="displayIndexList">显示顺序列表</param>
        public static void Remove(IList<int> displayIndexList = null)
        {
            // A null argument removes every control; otherwise only controls whose tag is in the
            // list are removed, and indices that match nothing are ignored.
            if (displayIndexList == null)
            {
                while (FocusList.Count() > 0)
                {
                    FocusList.Remove(FocusList[0]);
                }
            }
            else
            {
                // The matches are copied into a separate list first, because removing from
                // FocusList while Where is still enumerating it would throw.
                List<Control> list = FocusList.Where(c => displayIndexList.Contains(Convert.ToInt32(c.Tag))).ToList();

                if (list != null && list.Count() > 0)
                {
                    while (list.Count() > 0)
                    {
                        FocusList.Remove(list[0]);
                        list.Remove(list[0]);
                    }
                }
            }
        }


        #endregion


        protected override void OnAttached()
        {
            Console.WriteLine(AssociatedObject.GetHashCode());
            // Controls that are not tab stops are neither listed nor hooked, so this behavior
            // never sends focus to them.
            if (!AssociatedObject.IsTabStop)
            {
                return;
            }
            AssociatedObject.Tag = DisplayIndex;
            FocusList.Add(AssociatedObject);
            AssociatedObject.KeyDown += new KeyEventHandler(AssociatedObject_KeyDown);

            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            // For a control that was never listed, both the unhook and the removal do nothing.
            AssociatedObject.KeyDown -= new KeyEventHandler(AssociatedObject_KeyDown);
            FocusList.Remove(AssociatedObject);
            base.OnDetaching();
        }

        void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab)
            {
                return;
            }

            var displayIndex = Convert.ToInt32(AssociatedObject.Tag);
            // With its own tag 3 it looks for tag 4; on duplicate tags the earliest attached
            // control wins, and with no match Tab gets no extra handling here.
            var nextControl = FocusList.FirstOrDefault(c => Convert.ToInt32(c.Tag) == displayIndex + 1);
            if (nextControl == null)
            {
                return;
            }

            // Focus is queued on the dispatcher at Render priority so it runs after the current
            // key event has been handled.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Console.WriteLine(nextControl.Focus());
            }), System.Windows.Threading.DispatcherPriority.Render);



        }
    }
}
