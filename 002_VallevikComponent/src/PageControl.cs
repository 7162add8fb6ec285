using System;
using System.Windows;
using System.Windows.Controls;

namespace Vallevik.Component
{
    public class PageArgs : RoutedEventArgs
    {
        public PageArgs(RoutedEvent routedEvent, object source, int pageIndex) : base(routedEvent, source)
        {
            PageIndex = pageIndex;
        }

        public int PageIndex { get; }
    }

    /// <summary>
    /// A pager: previous and next buttons around "page / pages". OnPageIndexChanged is raised only
    /// when the user changes the page, not when code sets PageIndex.
    /// </summary>
    public class PageControl : UserControl
    {
        public static readonly RoutedEvent OnPageIndexChangedEvent =
            EventManager.RegisterRoutedEvent("OnPageIndexChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PageControl));

        private readonly Button previous = new Button { Content = "上一页", Margin = new Thickness(4, 0, 4, 0) };
        private readonly Button next = new Button { Content = "下一页", Margin = new Thickness(4, 0, 4, 0) };
        private readonly TextBlock label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        private int pageIndex = 1;
        private int pageSize = 10;
        private int recordCount;

        public PageControl()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(previous);
            panel.Children.Add(label);
            panel.Children.Add(next);
            Content = panel;
            previous.Click += (s, e) => GoTo(PageIndex - 1);
            next.Click += (s, e) => GoTo(PageIndex + 1);
            Refresh();
        }

        public event RoutedEventHandler OnPageIndexChanged
        {
            add { AddHandler(OnPageIndexChangedEvent, value); }
            remove { RemoveHandler(OnPageIndexChangedEvent, value); }
        }

        /// <summary>
        /// 1-based.
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex; }
            set { pageIndex = value; Refresh(); }
        }

        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = Math.Max(1, value); Refresh(); }
        }

        public int RecordCount
        {
            get { return recordCount; }
            set { recordCount = value; Refresh(); }
        }

        public int PageCount => Math.Max(1, (RecordCount + PageSize - 1) / PageSize);

        private void GoTo(int index)
        {
            if (index < 1 || index > PageCount || index == PageIndex)
            {
                return;
            }
            PageIndex = index;
            RaiseEvent(new PageArgs(OnPageIndexChangedEvent, this, index));
        }

        private void Refresh()
        {
            label.Text = string.Format("{0} / {1}", PageIndex, PageCount);
            previous.IsEnabled = PageIndex > 1;
            next.IsEnabled = PageIndex < PageCount;
        }
    }
}
