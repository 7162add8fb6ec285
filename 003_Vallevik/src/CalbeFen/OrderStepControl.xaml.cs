/*
 * Draws a horizontal row of clickable order steps and tracks which step is current. The public
 * CreateStep rebuilds the row from the order status, an optional trial stage, repair names and
 * completion. It gives each step grid an integer tag and records the repair tags and the
 * completion tag. Clicking a step, or selecting the last step during a build, sets RepairIndex,
 * IsLastRepairIndex and IsCompletedIndex from that tag, then StepIndex, whose change callback
 * recolors the row. Each step grid must hold its title text first and its underline second,
 * because the recolor reads children by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Vallevik.CalbeFen
{
    /// <summary>
    /// OrderStepControl.xaml 的交互逻辑
    /// </summary>
    public partial class OrderStepControl : UserControl
    {
        /// <summary>
        /// Step grids in display order, one per tag; the connector lines between them are kept only
        /// in the layout panel.
        /// </summary>
        IList<Grid> stepList;
        /// <summary>
        /// Tags of the repair steps in order, so a tag's position in this list gives the zero-based
        /// RepairIndex.
        /// </summary>
        IList<int> repairIndexList;
        /// <summary>
        /// Tag of the completion step, or -1 when the order is not complete.
        /// </summary>
        int completedIndex = -1;
        Brush defaultColor = new SolidColorBrush(Color.FromRgb(98, 98, 98));
        Brush selectedColor = new SolidColorBrush(Color.FromRgb(74, 166, 255));
        Brush borderColor = new SolidColorBrush(Color.FromRgb(205, 230, 254));
        Brush bottomBorderColor = new SolidColorBrush(Color.FromRgb(74, 199, 255));
        Thickness noMargin = new Thickness(0);
        /// <summary>
        /// Gap on both sides of each connector line between steps.
        /// </summary>
        Thickness borderMargin = new Thickness(10, 0, 10, 0);

        public OrderStepControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to 1, the tag of the first step. The callback runs only when the value actually
        /// changes, so setting the current tag again does not recolor anything.
        /// </summary>
        public static readonly DependencyProperty StepIndexProperty = DependencyProperty.Register("StepIndex", typeof(int), typeof(OrderStepControl), new PropertyMetadata(1, (s, e) =>
        {
            (s as OrderStepControl).OnStepIndexChanged();
        }));

        public int StepIndex
        {
            get { return Convert.ToInt32(GetValue(StepIndexProperty)); }
            set { SetValue(StepIndexProperty, value); }
        }

        public static readonly DependencyProperty RepairIndexProperty = DependencyProperty.Register("RepairIndex", typeof(int), typeof(OrderStepControl), new PropertyMetadata(-1));

        public int RepairIndex
        {
            get { return Convert.ToInt32(GetValue(RepairIndexProperty)); }
            set { SetValue(RepairIndexProperty, value); }
        }

        public static readonly DependencyProperty IsLastRepairIndexProperty = DependencyProperty.Register("IsLastRepairIndex", typeof(bool), typeof(OrderStepControl), new PropertyMetadata(false));

        public bool IsLastRepairIndex
        {
            get { return (bool)GetValue(IsLastRepairIndexProperty); }
            set { SetValue(IsLastRepairIndexProperty, value); }
        }

        public static readonly DependencyProperty IsCompletedIndexProperty = DependencyProperty.Register("IsCompletedIndex", typeof(bool), typeof(OrderStepControl), new PropertyMetadata(false));

        public bool IsCompletedIndex
        {
            get { return (bool)GetValue(IsCompletedIndexProperty); }
            set { SetValue(IsCompletedIndexProperty, value); }
        }

        /// <summary>
        /// Highlights the grid whose tag equals StepIndex with blue text and a visible underline,
        /// and resets every other grid; it does nothing before the first build.
        /// </summary>
        private void OnStepIndexChanged()
        {
            if (stepList == null || stepList.Count == 0)
                return;
            for (var i = 0; i < stepList.Count(); i++)
            {
                var item = stepList[i];
                var text = item.Children[0] as TextBlock;
                var bottomBorder = item.Children[1] as Border;
                if ((int)item.Tag == StepIndex)
                {
                    text.Foreground = selectedColor;
                    bottomBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    text.Foreground = defaultColor;
                    bottomBorder.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Tags are basic info 1, trial 2, service 3, repairs from 4 upward, and completion after
        /// them. Every step except the first is preceded by a connector line.
        /// </summary>
        public void CreateStep(Model.Enums.OrderStatus orderStatus, Model.Enums.OrderSubStatus orderSubStatus, bool isTry, bool isSelectLastStep, IList<String> repairNameList)
        {
            completedIndex = -1;
            layout.Children.Clear();
            if (stepList == null)
            {
                stepList = new List<Grid>();
            }
            if (repairIndexList == null)
            {
                repairIndexList = new List<int>();
            }
            stepList.Clear();
            repairIndexList.Clear();
            var tag = 1;
            // 添加 基础信息
            var gridBase = CreateStep("基本信息", tag);
            stepList.Add(gridBase);
            layout.Children.Add(gridBase);
            if (isTry)
            {
                layout.Children.Add(CreateBorderLine(VerticalAlignment.Center, borderColor, borderMargin));
                var gridTry = CreateStep("试修阶段", tag = 2);
                stepList.Add(gridTry);
                layout.Children.Add(gridTry);
            }

            // && binds before ||, so this reads: in service and not pending, or under repair, or
            // complete.
            if (orderStatus == Model.Enums.OrderStatus.服务中 && orderSubStatus != Model.Enums.OrderSubStatus.待处理 || orderStatus == Model.Enums.OrderStatus.返修中 || orderStatus == Model.Enums.OrderStatus.完成)
            {
                layout.Children.Add(CreateBorderLine(VerticalAlignment.Center, borderColor, borderMargin));
                var gridService = CreateStep("服务阶段", tag = 3);
                stepList.Add(gridService);
                layout.Children.Add(gridService);
            }

            if (repairNameList != null && repairNameList.Count > 0)
            {
                tag = 4;
                for (var i = 0; i < repairNameList.Count; i++)
                {
                    repairIndexList.Add(tag);
                    layout.Children.Add(CreateBorderLine(VerticalAlignment.Center, borderColor, borderMargin));
                    var grid = CreateStep(repairNameList[i], tag);
                    stepList.Add(grid);
                    layout.Children.Add(grid);
                    tag += 1;
                }

            }

            // After the loop, tag is one past the last repair, and it is raised again here. With
            // two repairs (4, 5) the completion tag is 7; with no repairs and the service stage
            // present it is 4.
            if (orderStatus == Model.Enums.OrderStatus.完成)
            {
                tag += 1;
                completedIndex = tag;
                layout.Children.Add(CreateBorderLine(VerticalAlignment.Center, borderColor, borderMargin));
                var gridCompleted = CreateStep("完成", tag);
                stepList.Add(gridCompleted);
                layout.Children.Add(gridCompleted);
            }
            // The other properties are set before StepIndex, so anything reacting to StepIndex
            // sees them already updated.
            if (isSelectLastStep)
            {
                // stepList always holds at least the basic info step at this point, so the index
                // is valid.
                var currentTag = Convert.ToInt32(stepList[stepList.Count() - 1].Tag);
                IsCompletedIndex = currentTag == completedIndex;
                if (repairIndexList.Contains(currentTag))
                {
                    // With repair tags 4, 5, 6 and a last tag of 6, RepairIndex is 2 and
                    // IsLastRepairIndex is true.
                    RepairIndex = repairIndexList.IndexOf(currentTag);
                    IsLastRepairIndex = repairIndexList.Count - 1 == RepairIndex;
                }
                else
                {
                    RepairIndex = -1;
                    IsLastRepairIndex = false;
                }
                StepIndex = currentTag;
            }
        }

        private Grid CreateStep(string title, int tag)
        {
            // A background with alpha 1 is almost invisible but makes the whole 56-wide cell
            // hit-testable, so clicks beside the text still reach the handler.
            var grid = new Grid()
            {
                Tag = tag,
                Cursor = System.Windows.Input.Cursors.Hand,
                Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0)),
                Width = 56
            };

            var text = new TextBlock()
            {
                Text = title,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Foreground = StepIndex == tag ? selectedColor : defaultColor
            };
            grid.MouseLeftButtonDown += gridStep_MouseLeftButtonDown;
            grid.Children.Add(text);
            // Order matters: OnStepIndexChanged takes Children[0] as the text and Children[1] as
            // the underline.
            grid.Children.Add(CreateBorderLine(VerticalAlignment.Bottom, bottomBorderColor, noMargin, grid.Width, tag));
            return grid;
        }

        private void gridStep_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Uses the same mapping as the selection branch of CreateStep; clicking a step that is
            // not a repair sets RepairIndex to -1.
            var tag = Convert.ToInt32((sender as Grid).Tag);
            // completedIndex is -1 for orders that are not complete, so IsCompletedIndex stays
            // false for them.
            IsCompletedIndex = tag == completedIndex;
            if (repairIndexList.Contains(tag))
            {
                RepairIndex = repairIndexList.IndexOf(tag);
                IsLastRepairIndex = repairIndexList.Count - 1 == RepairIndex;
            }
            else
            {
                RepairIndex = -1;
                IsLastRepairIndex = false;
            }
            StepIndex = tag;
        }

        /// <summary>
        /// A tag of -1 marks a connector line whose visibility is never touched; any other tag
        /// makes a step underline that is shown only while StepIndex equals that tag.
        /// </summary>
        private Border CreateBorderLine(VerticalAlignment verticalAlignment, Brush borderColor, Thickness margin, double width = 50, int tag = -1)
        {
            var border = new Border()
            {
                Height = 2,
                VerticalAlignment = verticalAlignment,
                Background = borderColor,
                Width = width,
                Margin = margin
            };
            if (tag != -1)
            {
                border.Visibility = StepIndex == tag ? Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            return border;
        }
    }
}
