/*
 * Shows a prompt with a caption, a label and one text field filled with a starting value, and
 * records whether the user applied or cancelled. The caller reads result and the trimmed value
 * after the window closes. setCoord, if called, places the window at a given screen point.
 */
using System.Windows;
using System.Windows.Controls;
using ssclib;


namespace Reports
{
    /// <summary>
    /// Логика взаимодействия для wndInputBox.xaml
    /// </summary>
    public partial class wndInputBox : Window
    {
        public enum ibResultType { ibrCancel = 0, ibrApply = 1, }
        /// <summary>
        /// Starts as ibrCancel, the zero default, so closing by the title bar also reads as cancel;
        /// only the apply button sets ibrApply.
        /// </summary>
        public ibResultType result;

        /// <summary>
        /// Trimmed on each read, so an input of only spaces yields an empty string.
        /// </summary>
        public string value { get { return tbInput.Text.Trim(); } }

        public wndInputBox(string title, string label, string value)
        { InitializeComponent();

            // Runs after InitializeComponent because the buttons exist only once the markup is
            // loaded.
            RefreshLanguage();

            Title = title;
            lblLabel.Content = label;
            tbInput.Text = value;
        }

        /// --------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbInput.Focus();
            // Selecting all lets typing replace the starting value at once.
            tbInput.SelectAll();
        }

        /// --------------------------------------------------------------------
        private void RefreshLanguage()
        {
            btnApply.Content = common_var.Lang.StrUpper(common_const.phApply);
            btnCancel.Content = common_var.Lang.StrUpper(common_const.phCancel);
        }

        /// --------------------------------------------------------------------
        public void setCoord(System.Windows.Point coord)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;

            Left = coord.X;
            Top = coord.Y;
        }


        /// --------------------------------------------------------------------
        private void btnApply_Click(object sender, RoutedEventArgs e)
        { result = ibResultType.ibrApply; Close(); }

        /// --------------------------------------------------------------------
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        { result = ibResultType.ibrCancel; Close(); }
    }
}
