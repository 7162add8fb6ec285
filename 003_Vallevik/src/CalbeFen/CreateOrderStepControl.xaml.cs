/*
 * Draws a three-step progress indicator for order creation, driven by the StepIndex dependency
 * property. The constructor collects three named borders in order, and OnStepChanged restyles each
 * one as completed, current or upcoming. OnStepChanged runs once on Loaded and again whenever
 * StepIndex changes after loading. The control is its own DataContext, so its XAML can bind to its
 * ImageCount, BudgetPrice and StudioName properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Vallevik.CalbeFen
{
    /// <summary>
    /// CreateOrderStepControl.xaml 的交互逻辑
    /// </summary>
    public partial class CreateOrderStepControl : UserControl
    {
        /// <summary>
        /// StepIndex is 1-based and defaults to 1. A change made before the control is loaded is
        /// not painted here; the Loaded handler reads the value at that point and paints it.
        /// </summary>
        public static readonly DependencyProperty StepIndexProperty =
        DependencyProperty.Register(
          "StepIndex", typeof(int), typeof(CreateOrderStepControl),
            new PropertyMetadata(1, new PropertyChangedCallback((o, s) =>
            {
                CreateOrderStepControl control = o as CreateOrderStepControl;
                if (control.IsLoaded)
                    control.OnStepChanged();
            })));

        public static readonly DependencyProperty ImageCountProperty =
        DependencyProperty.Register(
          "ImageCount", typeof(int), typeof(CreateOrderStepControl),
            new PropertyMetadata(0));

        public static readonly DependencyProperty BudgetPriceProperty =
        DependencyProperty.Register(
          "BudgetPrice", typeof(double), typeof(CreateOrderStepControl),
            new PropertyMetadata(0.00));

        public static readonly DependencyProperty StudioNameProperty =
        DependencyProperty.Register(
          "StudioName", typeof(string), typeof(CreateOrderStepControl),
            new PropertyMetadata(string.Empty));


        public CreateOrderStepControl()
        {
            InitializeComponent();
            this.DataContext = this;
            // The array order fixes the mapping: element i stands for step i + 1, so b1 is step 1
            // and b3 is step 3.
            BorderStepList = new Border[] { b1, b2, b3 };
            this.Loaded += CreateOrderStepControl_Loaded;           
        }

        void CreateOrderStepControl_Loaded(object sender, RoutedEventArgs e)
        {
            OnStepChanged();
        }

        public int StepIndex
        {
            get { return Convert.ToInt32(GetValue(StepIndexProperty)); }
            set { SetValue(StepIndexProperty, value); }
        }

        public int ImageCount
        {
            get { return Convert.ToInt32(GetValue(ImageCountProperty)); }
            set { SetValue(ImageCountProperty, value); }
        }

        public double BudgetPrice
        {
            get { return Convert.ToDouble(GetValue(BudgetPriceProperty)); }
            set { SetValue(BudgetPriceProperty, value); }
        }

        public string StudioName
        {
            get { return (string)GetValue(StudioNameProperty); }
            set { SetValue(StudioNameProperty, value); }
        }

        #region Properties

        private IList<Border> BorderStepList;
       
        /// <summary>
        /// Grey marks upcoming steps, blue marks the current and completed steps, and white serves
        /// as the resting background and as the current step's text colour.
        /// </summary>
        private System.Windows.Media.SolidColorBrush Color_AfterIndex = new SolidColorBrush(Color.FromRgb(184, 184, 184));
        private System.Windows.Media.SolidColorBrush Color_CurrentIndex = new SolidColorBrush(Color.FromRgb(55, 144, 255));
        private System.Windows.Media.SolidColorBrush BgColor_NoCurrentIndex = new SolidColorBrush(Colors.White);
        
        private Thickness OneThickness = new Thickness(1.5);
        private Thickness NoThickness = new Thickness(0);
        #endregion
        #region Event Method

        /// <summary>
        /// Each call restyles every border from scratch, so it can be called any number of times.
        /// For StepIndex 2, b1 gets a blue 1.5 border and blue text. b2 is filled blue with white
        /// text and no border, and b3 gets a grey border and grey text. A StepIndex of 0 makes all
        /// three upcoming, and 4 or more makes all three completed.
        /// </summary>
        private void OnStepChanged()
        {
            for (int i = 0; i < BorderStepList.Count; ++i)
            {
                // Background and thickness are reset first because only the current step changes
                // them. Without the reset, a border that was current earlier would keep its blue
                // fill and zero border.
                BorderStepList[i].Background = BgColor_NoCurrentIndex;
                BorderStepList[i].BorderThickness = OneThickness; 
                if (i + 1 < StepIndex)
                {
                    BorderStepList[i].BorderBrush = this.Color_CurrentIndex;
                    // Setting the attached TextBlock.Foreground on the border lets text elements
                    // inside it inherit the colour unless they set their own.
                    TextBlock.SetForeground(BorderStepList[i], this.Color_CurrentIndex);
                }
                else
                    if (i + 1 == StepIndex)
                    {
                        BorderStepList[i].BorderThickness = NoThickness;
                        BorderStepList[i].Background = this.Color_CurrentIndex;
                        TextBlock.SetForeground(BorderStepList[i], this.BgColor_NoCurrentIndex);
                    }
                    else
                    {
                        BorderStepList[i].BorderBrush = this.Color_AfterIndex;
                        TextBlock.SetForeground(BorderStepList[i], this.Color_AfterIndex);
                    }  
            }
        }

        #endregion
    }
}
