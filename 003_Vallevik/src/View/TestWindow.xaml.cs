/*
 * Backs a plain WPF window that only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Vallevik.View
{
	public partial class TestWindow : Window
	{
		public TestWindow()
		{
			InitializeComponent();
		}
	}
}
