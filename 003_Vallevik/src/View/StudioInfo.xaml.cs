/*
 * Backs an info window whose markup is loaded at construction; its only handler closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Vallevik.View
{
	public partial class StudioInfo : BaseWindow
	{
		public StudioInfo()
		{
			this.InitializeComponent();
		}

		private void btn_Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
