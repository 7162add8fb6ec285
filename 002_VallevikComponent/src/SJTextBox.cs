using System.Windows.Controls;

namespace Vallevik.Component
{
    /// <summary>
    /// The program's text box.
    /// </summary>
    public class SJTextBox : TextBox
    {
    }
}
