using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Vallevik.Component
{
    public partial class RoundWaitProgressxaml : UserControl
    {
        public RoundWaitProgressxaml()
        {
            // Must run first, or the grids named in the markup are still null.
            InitializeComponent();
        }

        /// <summary>
        /// One default brush instance is shared by every control that never sets Color.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(RoundWaitProgressxaml), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly DependencyProperty AnimationSizeProperty =
            DependencyProperty.Register("AnimationSize", typeof(double), typeof(RoundWaitProgressxaml), new PropertyMetadata(50.0));

        public double AnimationSize
        {
            get { return Convert.ToDouble(GetValue(AnimationSizeProperty)); }
            set { SetValue(AnimationSizeProperty, value); }
        }

        public static readonly DependencyProperty PlayProperty =
            DependencyProperty.Register("Play", typeof(Boolean), typeof(RoundWaitProgressxaml), new PropertyMetadata(false, (s, e) =>
            {
              
            }));

        public bool Play
        {
            get { return (bool)GetValue(PlayProperty); }
            set { SetValue(PlayProperty, value); }
        }
    }
}
