/*
 * Shows a modal message with a chosen icon and button set, and records in result which button
 * closed it. The constructor relabels and shows buttons per set: OK becomes Exit or Yes, and No
 * appears for the yes/no sets. btnOK_Click maps that same button to mbrExit, mbrYes or mbrOK.
 * Callers either place the box directly with setCoord(Point) or use the five-argument setCoord.
 * That overload only stores a target centre and bounds, which RefreshCoord applies on Loaded once
 * the actual size is known.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using ssclib;


namespace Reports
{
	/// <summary>
	/// Interaction logic for wndMessageBox.xaml
	/// </summary>
	public partial class wndMessageBox : Window
	{
		/// <summary>
		/// Stays false unless the five-argument setCoord runs, so otherwise RefreshCoord leaves the
		/// position alone.
		/// </summary>
		private bool needSetCoord = false;
		private int setLeft;
		private int setTop;
		private double minLeft;
		private double minTop;
		private double h;
		private common_const.mbButtonsType buttons;
		private mbResultType _result;
		public mbResultType result
		{
			get
			{
				return _result;
			}
		}
		public wndMessageBox(string title, string content, common_const.mbIconType icon, common_const.mbButtonsType buttons)
		{
			InitializeComponent();
			this.Title = title;
			this.buttons = buttons;
			tbContent.Text = content;
			RefreshLanguage();
			// Button sets without a case here keep the layout from the markup.
			switch (buttons)
			{
				case common_const.mbButtonsType.mbbOK:
					btnCancel.Visibility = Visibility.Hidden;
					break;
				case common_const.mbButtonsType.mbbExitCancel:
					btnOK.Content = common_var.Lang.Str(common_const.phExit);
					break;
				case common_const.mbButtonsType.mbbYesNo:
					btnOK.Content = common_var.Lang.Str(common_const.phYes);
					btnNo.Visibility = Visibility.Visible;
					btnCancel.Visibility = Visibility.Hidden;
					break;
				case common_const.mbButtonsType.mbbYesNoCancel:
					btnOK.Content = common_var.Lang.Str(common_const.phYes);
					btnNo.Visibility = Visibility.Visible;
					break;
			}
			switch (icon)
			{
				case common_const.mbIconType.mbiQuestion:
					imgIcon.Source = new BitmapImage(new Uri(@"/images/msgb_question.png", UriKind.Relative));
					break;
				case common_const.mbIconType.mbiInfo:
					imgIcon.Source = new BitmapImage(new Uri(@"/images/msgb_info.png", UriKind.Relative));
					break;
				case common_const.mbIconType.mbiWarning:
					imgIcon.Source = new BitmapImage(new Uri(@"/images/msgb_warning.png", UriKind.Relative));
					break;
				case common_const.mbIconType.mbiError:
					imgIcon.Source = new BitmapImage(new Uri(@"/images/msgb_error.png", UriKind.Relative));
					break;
			}

			btnOK.Focus();
		}
		//---------------------------------------------------

		public void setCoord(System.Windows.Point coord)
		{
			this.WindowStartupLocation = WindowStartupLocation.Manual;
			this.Left = coord.X;
			this.Top = coord.Y;
		}
		//---------------------------------------------------

		public void setCoord(double left, double top, double minLeft, double minTop, double h)
		{
			this.WindowStartupLocation = WindowStartupLocation.Manual;
			needSetCoord = true;
			this.minLeft = minLeft;
			this.minTop = minTop;
			this.h = h;
			setLeft = (int)Math.Round(left);
			setTop = (int)Math.Round(top);
		}
		//---------------------------------------------------

		private void RefreshCoord()
		{
			if (!needSetCoord)
			{
				return;
			}

			// The stored point is the window centre, clamped to the bounds. Example: setLeft 500
			// with width 200 gives left 400, raised to minLeft if lower. With minTop 0, h 600 and
			// height 150, a top of 500 becomes 450 so the bottom stays within minTop + h.
			var l = setLeft - ActualWidth / 2;
			var t = setTop - ActualHeight / 2;
			if (l < minLeft)
				l = minLeft;
			if (t < minTop)
				t = minTop;
			if (t + ActualHeight > minTop + h)
				t = minTop + h - ActualHeight;

			this.Left = l;
			this.Top = t;
		}
		//---------------------------------------------------

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			RefreshCoord();
		}
		//---------------------------------------------------

		private void RefreshLanguage()
		{
			btnCancel.Content = common_var.Lang.Str(common_const.phCancel);
			btnNo.Content = common_var.Lang.Str(common_const.phNo);
		}
		//---------------------------------------------------

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			_result = mbResultType.mbrCancel;
			this.Close();
		}
		//---------------------------------------------------

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			switch (buttons)
			{
				case common_const.mbButtonsType.mbbExitCancel:
					_result = mbResultType.mbrExit;
					break;
				case common_const.mbButtonsType.mbbYesNo:
				case common_const.mbButtonsType.mbbYesNoCancel:
					_result = mbResultType.mbrYes;
					break;
				default:
					_result = mbResultType.mbrOK;
					break;
			}
			this.Close();
		}
		//---------------------------------------------------

		private void btnNo_Click(object sender, RoutedEventArgs e)
		{
			_result = mbResultType.mbrNo;
			this.Close();
		}
	}
}
