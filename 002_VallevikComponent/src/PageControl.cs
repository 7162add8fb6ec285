/*
 * Provides a pager control. A change to any of the three dependency properties PageIndex, PageSize
 * and RecordCount calls Refresh, which redraws the label and enables or disables the buttons. The
 * buttons go through GoTo, which checks the target page, sets PageIndex and raises the bubbling
 * OnPageIndexChanged with a PageArgs. PageIndex binds two-way by default, so a page chosen with
 * the buttons flows back to the bound source.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Vallevik.Component
{
    /// <summary>
    /// Carries the page chosen; handlers receive it as RoutedEventArgs and cast it to PageArgs to
    /// read PageIndex.
    /// </summary>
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
        public PageControl()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(previous);
            panel.Children.Add(label);
            panel.Children.Add(next);
            Content = panel;
            previous.Click += (s, e) => GoTo(PageIndex - 1);
            next.Click += (s, e) => GoTo(PageIndex + 1);
            // Property defaults do not fire change callbacks, so the first label, 1 / 1, is drawn
            // here.
            Refresh();
        }

        public event RoutedEventHandler OnPageIndexChanged
        {
            add { AddHandler(OnPageIndexChangedEvent, value); }
            remove { RemoveHandler(OnPageIndexChangedEvent, value); }
        }

        public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register("PageIndex", typeof(int), typeof(PageControl),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => ((PageControl)s).Refresh()));

        public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register("PageSize", typeof(int), typeof(PageControl),
            new PropertyMetadata(10, (s, e) => ((PageControl)s).Refresh()));

        public static readonly DependencyProperty RecordCountProperty = DependencyProperty.Register("RecordCount", typeof(int), typeof(PageControl),
            new PropertyMetadata(0, (s, e) => ((PageControl)s).Refresh()));

        /// <summary>
        /// 1-based.
        /// </summary>
        public int PageIndex
        {
            get { return (int)GetValue(PageIndexProperty); }
            set { SetValue(PageIndexProperty, value); }
        }

        public int PageSize
        {
            get { return (int)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }

        public int RecordCount
        {
            get { return (int)GetValue(RecordCountProperty); }
            set { SetValue(RecordCountProperty, value); }
        }

        /// <summary>
        /// Ceiling of RecordCount / PageSize, at least 1, with a PageSize below 1 taken as 1: 25
        /// records of 10 give (25 + 9) / 10 = 3 pages, and 0 records give 0, still shown as 1 page.
        /// </summary>
        public int PageCount => Math.Max(1, (RecordCount + Math.Max(1, PageSize) - 1) / Math.Max(1, PageSize));

        private void GoTo(int index)
        {
            // Out-of-range or unchanged pages are ignored and raise no event; at the ends the
            // disabled buttons already keep clicks from reaching here.
            if (index < 1 || index > PageCount || index == PageIndex)
            {
                return;
            }
            // Set before raising, so handlers already read the new PageIndex and the change
            // callback has redrawn the label.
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
