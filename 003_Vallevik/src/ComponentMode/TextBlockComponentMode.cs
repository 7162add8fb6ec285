/*
 * Text mode. A click places one borderless, transparent TextBox at the point, records a
 * FrameworkElement step and focuses the box. When the box loses focus it becomes read-only, or is
 * removed if still empty, and the mode is ready for the next box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Vallevik.ComponentMode
{
    public class TextBlockComponentMode : BaseComponentMode
    {
        private TextBox _textBox;

        public override void OnActivated()
        {
            if (_InkCanvas != null)
            {
                _InkCanvas.Cursor = Cursors.IBeam;
                _InkCanvas.ForceCursor = true;
                _InkCanvas.EditingMode = InkCanvasEditingMode.None;
            }
        }

        public override void OnMouseLeftDown(System.Windows.Point point)
        {
            // While a box is still being edited, further clicks are ignored.
            if (_textBox != null)
            {
                return;
            }

            _textBox = new TextBox()
            {
                Foreground = new SolidColorBrush(_InkCanvas.DefaultDrawingAttributes.Color),
                FontSize = 16,
                Background = new SolidColorBrush(Colors.Transparent),
                MinWidth = 50,
                BorderThickness = new Thickness(0)
            };
            // The handler unhooks itself, so each box is finished only once.
            _textBox.LostFocus += new RoutedEventHandler(_textBox_LostFocus);
            InkCanvas.SetLeft(_textBox, point.X);
            InkCanvas.SetTop(_textBox, point.Y);
            _InkCanvas.Children.Add(_textBox);

            _StepRecorder.Add(StepRecorder.RecordType.FrameworkElement);

            _textBox.Focus();
        }

        void _textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_textBox != null)
            {
                _textBox.IsReadOnly = true;
                if (string.IsNullOrEmpty(_textBox.Text))
                {
                    // An empty box is taken off the canvas; one with text stays as read-only text.
                    _InkCanvas.Children.Remove(_textBox);
                }
                _textBox.LostFocus -= new RoutedEventHandler(_textBox_LostFocus);
                // Clearing the field lets the next click create a new box.
                _textBox = null;
            }
        }
    }
}
