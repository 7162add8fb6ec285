/*
 * Collects a 1–5 star rating and a text comment in a modal dialog. Clicking a star colours every
 * star up to the clicked one and records the score. The OK button closes the dialog with a true
 * result, and close or cancel closes it with false. The static ShowConfirm opens the dialog, waits
 * for it to close, and returns the score and comment only on OK.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Vallevik.Component;
using Vallevik.View;

namespace Vallevik.CalbeFen
{
	/// <summary>
	/// CommentWindow.xaml 的交互逻辑
	/// </summary>
	public partial class CommentWindow : BaseWindow
	{
        /// <summary>
        /// The five star shapes in display order. The list is filled when the window has loaded, so
        /// star clicks depend on Loaded having run first.
        /// </summary>
        IList<Path> pathList;

        Brush defaultColor = new SolidColorBrush(Color.FromRgb(216, 216, 216));
        Brush selectedColor = new SolidColorBrush(Color.FromRgb(245, 166, 35));
		public CommentWindow()
		{
			this.InitializeComponent();
            this.Loaded += CommentWindow_Loaded;
		}

        void CommentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            pathList = new List<Path> { path_1, path_2, path_3, path_4, path_5 };
            foreach (var path in pathList)
            {
                path.Fill = defaultColor;
            }
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        /// <summary>
        /// Gives the dialog result for ShowDialog's caller and closes the window; the OK and cancel
        /// paths differ only in the bool they pass.
        /// </summary>
        private void Close(bool dialogResult)
        {
            this.DialogResult = dialogResult;
            this.Close();
        }


        void btnStar_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag is the zero-based star position. For example, Tag "2" fills stars
            // 0, 1 and 2 with the selected brush, greys stars 3 and 4, and sets the score to 3.
            int index = Convert.ToInt32((sender as SJButton).Tag);
            for (int i = 0; i < pathList.Count; i++)
            {
                pathList[i].Fill = i <= index ? selectedColor : defaultColor;
            }
            score = index + 1;
        }

        /// <summary>
        /// Stays 0 if the user presses OK without clicking a star.
        /// </summary>
        int score;

        /// <summary>
        /// Returns an anonymous object with score and comment fields, or null when the dialog ends
        /// any way other than OK.
        /// </summary>
        public static object ShowConfirm()
        {
            var window = new CommentWindow();
            var result = window.ShowDialog();
            if (result == true)
            {
                return new { score=window.score, comment=window.txtComment.Text };
            }
            return null;
        }
    }
}
