/*
 * Gives a borderless, transparent window its own drag and size handling: the constructor strips
 * the frame and moves the window on a left-button press, and Normal, Min and MaxOrNormal set both
 * WPF's WindowState and the tracked _WindowState, which the drag check and the maximize toggle
 * read.
 */
using System.Windows;
using System.Windows.Input;

namespace Vallevik.View
{
    /// <summary>
    /// The program's borderless window: its own title bar buttons call Min, MaxOrNormal and Close,
    /// and it drags by any free area while CanDragMove.
    /// </summary>
    public class BaseWindow : Window
    {
        public BaseWindow()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            CanDragMove = true;
            MouseLeftButtonDown += (s, e) =>
            {
                // DragMove needs the left button held down, and a window tracked as maximized
                // never drags.
                if (CanDragMove && _WindowState != BaseWindowState.Max && e.ButtonState == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
        }

        public bool CanDragMove { get; set; }

        public BaseWindowState _WindowState { get; set; }

        public void Normal()
        {
            WindowState = WindowState.Normal;
            _WindowState = BaseWindowState.Normal;
        }

        public void Min()
        {
            WindowState = WindowState.Minimized;
            _WindowState = BaseWindowState.Min;
        }

        public void MaxOrNormal()
        {
            // Toggles by _WindowState, so only changes made through these methods count.
            if (_WindowState == BaseWindowState.Max)
            {
                Normal();
                return;
            }
            WindowState = WindowState.Maximized;
            _WindowState = BaseWindowState.Max;
        }
    }
}
