/*
 * Lets the user pick a name and save the current report under it, overwriting an existing file
 * only after confirmation. On load the name box is filled from the current report and the list is
 * filled from the `.rin` files in the project's Reports folder. Picking a row copies its name into
 * the box. Save and double-click both go through the same handler, which checks the name against
 * the listed rows before calling `SaveAs` on the current report.
 */
using ssclib;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Reports
{
  public partial class wndSaveAs : Window
  {

    /// <summary>
    /// Positions the window at a given screen point. Switching to manual startup location is what
    /// makes WPF honour `Left` and `Top` instead of centring the window.
    /// </summary>
    public void setCoord(Point coord)
    {
      this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
      this.Left = coord.X;
      this.Top = coord.Y;
    }

    private void RefreshLanguage()
    {
      this.Title = common_var.Lang.Str(common_const.phSaveAs) + "...";
      this.lblReportName.Content = common_var.Lang.Str(common_const.phReportName) + ":";
      this.lblRecent.Content = common_var.Lang.Str(common_const.phPreviouslySavedReports) + ":";
      this.colReportName.Header = common_var.Lang.Str(common_const.phReportName) + ":";
      this.btnSave.Content = common_var.Lang.StrUpper(common_const.phSave);
    }

    public wndSaveAs()
    {
      this.InitializeComponent();
      this.RefreshLanguage();
    }

    /// <summary>
    /// Rebuilds the list from disk on each call. The reports folder path is built by plain
    /// concatenation, so `currentProjectPath` must end with a separator: "proj\\" gives
    /// "proj\\Reports\\". If either folder is missing, an info box is shown and the list stays
    /// empty.
    /// </summary>
    private void RefreshReports()
    {
      this.lvReports.Items.Clear();
      var info = new DirectoryInfo(global.currentProjectPath);
      if (info.Exists)
      {
        DirectoryInfo directoryInfo = new DirectoryInfo(global.currentProjectPath + "Reports\\");
        if (directoryInfo.Exists)
        {
          foreach (FileInfo fileInfo in directoryInfo.GetFiles("*.rin"))
          {
            // Each row shows the file name without its extension and its creation time.
            wndSaveAs.lvItemSaveAs item = new wndSaveAs.lvItemSaveAs(System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name), fileInfo.CreationTime);
            this.lvReports.Items.Add(item);
          }
        }
        else
        {
          var _wnd = new wndMessageBox(common_var.Lang.Str(common_const.phNotFoundShe), common_var.Lang.Str(common_const.phReportFolderNotFound), common_const.mbIconType.mbiInfo, common_const.mbButtonsType.mbbOK);
          _wnd.Owner = this;
          _wnd.ShowDialog();
        }
      }
      else
      {
        var _wnd = new wndMessageBox(common_var.Lang.Str(common_const.phNotFoundShe), common_var.Lang.Str(common_const.phProjectFolderNotFound), common_const.mbIconType.mbiInfo, common_const.mbButtonsType.mbbOK);
        _wnd.Owner = this;
        _wnd.ShowDialog();
      }
    }

    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
      // The name is trimmed, so a name of only spaces counts as empty and triggers the warning.
      var reportName = this.tbReportName.Text.Trim();
      if (reportName == "")
      {
        var _wnd = new wndMessageBox(common_var.Lang.Str(common_const.phEnterAName), common_var.Lang.Str(common_const.phFirstEnterReportName) + ".", common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK);
        _wnd.Owner = this;
        _wnd.ShowDialog();
        this.tbReportName.Focus();
      }
      else
      {
        bool exists = false;
        // The duplicate check only looks at the listed rows and ignores case, so "Monthly" matches
        // an existing "monthly.rin".
        for (int index = 0; index < this.lvReports.Items.Count; ++index)
        {
          if (string.Compare(((wndSaveAs.lvItemSaveAs)this.lvReports.Items[index]).name, reportName, true) == 0)
          {
            exists = true;
            break;
          }
        }
        if (exists)
        {
          wndMessageBox msgBox = new wndMessageBox(common_var.Lang.Str(common_const.phReplace) + "?", common_var.Lang.Str(common_const.phReportAlreadyExistsReplace), common_const.mbIconType.mbiQuestion, common_const.mbButtonsType.mbbYesNo);
          msgBox.Owner = this;
          msgBox.ShowDialog();
          // Declining the overwrite returns without saving and leaves the window open.
          if (msgBox.result != mbResultType.mbrYes)
            return;
        }
        // The window closes only when `SaveAs` reports success; on failure it stays open so the
        // user can try another name.
        if (!global.currentReport.SaveAs(reportName))
          return;
        this.Close();
      }
    }

    private void lvReports_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      FrameworkElement frameworkElement = e.OriginalSource as FrameworkElement;
      if (!(frameworkElement.DataContext is wndSaveAs.lvItemSaveAs))
        return;
      // A double-click on a row acts like pressing Save. The first click has already selected the
      // row, which put its name into the text box. The null event args are never read by the save
      // handler.
      this.btnSave_Click(sender, null);
    }

    private void lvReports_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.lvReports.SelectedItems.Count != 1)
        return;
      this.tbReportName.Text = ((wndSaveAs.lvItemSaveAs)this.lvReports.SelectedItems[0]).name;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      this.tbReportName.Text = global.currentReport.ReportName;
      this.RefreshReports();
    }

    public class lvItemSaveAs
    {
      /// <summary>
      /// The timestamp is turned into text once, here, using the current culture's default date
      /// format.
      /// </summary>
      public lvItemSaveAs(string name, DateTime timestamp)
      {
        this.name = name;
        this.timestamp = timestamp.ToString();
      }

      public string name { get; set; }

      public string timestamp { get; set; }
    }
  }
}
