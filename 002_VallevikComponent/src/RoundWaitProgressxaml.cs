/*
 * Shows a busy indicator as five dots circling a shared centre, one dot per grid. Changing Play
 * calls Spin, which sets the control's visibility, builds each dot on the first call, then starts
 * or stops the rotations. Color and AnimationSize are read only when the dots are built, so
 * changing them later does not resize or recolour existing dots.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Vallevik.Component
{
    public partial class RoundWaitProgressxaml : UserControl
    {
        public RoundWaitProgressxaml()
        {
            InitializeComponent();
        }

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

        /// <summary>
        /// The callback runs only when the value changes, so Spin is not called for the default
        /// false.
        /// </summary>
        public static readonly DependencyProperty PlayProperty =
            DependencyProperty.Register("Play", typeof(Boolean), typeof(RoundWaitProgressxaml), new PropertyMetadata(false, (s, e) =>
            {
                ((RoundWaitProgressxaml)s).Spin((bool)e.NewValue);
            }));

        /// <summary>
        /// Shows five dots circling while playing; hides them when stopped.
        /// </summary>
        private void Spin(bool play)
        {
            Visibility = play ? Visibility.Visible : Visibility.Collapsed;
            var grids = new[] { g1, g2, g3, g4, g5 };
            for (int i = 0; i < grids.Length; i++)
            {
                // Each dot sits at the top centre of a square grid, so rotating the grid about its
                // centre moves the dot along a circle. Opacity fades along the trail: dot 0 is 1.0
                // and dot 4 is 0.4.
                if (grids[i].Children.Count == 0)
                {
                    grids[i].Width = grids[i].Height = AnimationSize;
                    grids[i].RenderTransformOrigin = new Point(0.5, 0.5);
                    grids[i].Children.Add(new Ellipse
                    {
                        Width = AnimationSize / 6,
                        Height = AnimationSize / 6,
                        Fill = Color,
                        Opacity = 1 - i * 0.15,
                        VerticalAlignment = VerticalAlignment.Top,
                        HorizontalAlignment = HorizontalAlignment.Center
                    });
                }
                // A new transform replaces the old one on every call, which drops any running
                // animation and resets the angle to 0. When play is false nothing restarts, so the
                // dots stop.
                var rotate = new RotateTransform();
                grids[i].RenderTransform = rotate;
                if (play)
                {
                    // Each dot starts 100 ms after the one before it, so dot 4 starts at 400 ms.
                    // Each turn takes 1.2 s, eased at both ends.
                    rotate.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.2))
                    {
                        BeginTime = TimeSpan.FromMilliseconds(i * 100),
                        RepeatBehavior = RepeatBehavior.Forever,
                        AccelerationRatio = 0.3,
                        DecelerationRatio = 0.3
                    });
                }
            }
        }

        public bool Play
        {
            get { return (bool)GetValue(PlayProperty); }
            set { SetValue(PlayProperty, value); }
        }
    }
}
