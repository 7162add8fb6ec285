/*
 * Numeric spinner that keeps the Number dependency property between MinNumber and MaxNumber and
 * moves it by Step through the minus and plus buttons. Range checks happen in Number's change
 * callback, so the buttons and any outside binding are clamped the same way. Defaults are 0 for
 * Number and MinNumber, double.MaxValue for the maximum, and 0.5 for Step.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Vallevik.CalbeFen
{
    public partial class NumberBox : UserControl
    {
        /// <summary>
        /// Every change to Number runs the clamp, whether it comes from a binding, from code or
        /// from a button.
        /// </summary>
        public static readonly DependencyProperty NumberProperty = DependencyProperty.Register("Number", typeof(double), typeof(NumberBox), new PropertyMetadata(0.0, (s, e) =>
        {
            (s as NumberBox).OnNumberChanged();
        }));

        public NumberBox()
        {
            InitializeComponent();
        }

        public double Number
        {
            get
            {
                return Convert.ToDouble(GetValue(NumberProperty));
            }
            set
            {
                SetValue(NumberProperty, value);
            }
        }

        /// <summary>
        /// Changing MinNumber or MaxNumber does not re-clamp the current Number; that happens only
        /// on the next change to Number.
        /// </summary>
        public static readonly DependencyProperty MinNumberProperty = DependencyProperty.Register("MinNumber", typeof(double), typeof(NumberBox), new PropertyMetadata(0.0));

        public double MinNumber
        {
            get
            {
                return Convert.ToDouble(GetValue(MinNumberProperty));
            }
            set
            {
                SetValue(MinNumberProperty, value);
            }
        }

        public static readonly DependencyProperty MaxNumberProperty = DependencyProperty.Register("MaxNumber", typeof(double), typeof(NumberBox), new PropertyMetadata(double.MaxValue));

        public double MaxNumber
        {
            get
            {
                return Convert.ToDouble(GetValue(MaxNumberProperty));
            }
            set
            {
                SetValue(MaxNumberProperty, value);
            }
        }
        public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(double), typeof(NumberBox), new PropertyMetadata(0.5));

        public double Step
        {
            get
            {
                return Convert.ToDouble(GetValue(StepProperty));
            }
            set
            {
                SetValue(StepProperty, value);
            }
        }
        /// <summary>
        /// Setting Number inside the callback fires the callback again, and that second pass finds
        /// the value in range. For example, with Min 0, Step 0.5 and Number 0.3, minus gives -0.2,
        /// which is clamped to 0.
        /// </summary>
        private void OnNumberChanged()
        {
            if (Number < MinNumber)
            {
                Number = MinNumber;
                return;
            }
            if (Number > MaxNumber)
            {
                Number = MaxNumber;
                return;
            }
        }
        /// <summary>
        /// -
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_sub_Click(object sender, RoutedEventArgs e)
        {
            // Can go below MinNumber for a moment; the change callback then clamps it.
            Number -= Step;
        }
        /// <summary>
        /// +
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            Number += Step;
        }
    }
}
