/*
 * Shows a localised hint window about periodic values. All captions are set once in the
 * constructor, and the table title joins the upper-case interval and average labels with a fixed
 * run of spaces.
 */
using System.Windows;
using ssclib;

namespace Reports
{
	/// <summary>
	/// Interaction logic for wndPeriodicHint.xaml
	/// </summary>
	public partial class wndPeriodicHint : Window
	{
		public wndPeriodicHint()
		{
			InitializeComponent();
			RefreshLanguage();
		}
		//---------------------------------------------------

		private void RefreshLanguage()
		{
			Title = common_var.Lang.Str(common_const.phHint);
			lblExample.Content = common_var.Lang.StrUpper(common_const.phExample);
			lblHintText.Text = common_var.Lang.Str(common_const.phPeriodicAdvancedHint);
			lblTblTitle.Content = common_var.Lang.StrUpper(common_const.phInterval) + "                   " + common_var.Lang.StrUpper(common_const.phAverage);
		}
	}
}
