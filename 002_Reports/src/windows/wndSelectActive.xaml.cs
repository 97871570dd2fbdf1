/*
 * Lists the columns of a data source that have a link, and lets the user switch each link's
 * `Active` flag on or off. The list is built on load from the source's data-source columns. Each
 * row holds the column together with its link. The buttons and double-click write `Active`
 * straight onto the link objects, then raise a property change so the row's text updates. The
 * window has no apply or cancel step.
 */
using ssclib;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Reports
{
  public partial class wndSelectActive : Window
  {
    private source editSource;

    /// <summary>
    /// Only a reference to the source is kept, and the list is built later, in `Window_Loaded`.
    /// </summary>
    public wndSelectActive(ref source src)
    {
      this.InitializeComponent();
      this.editSource = src;
      this.RefreshLanguage();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      this.RefreshColumns();
    }

    private void RefreshLanguage()
    {
      this.Title = common_var.Lang.Str(common_const.phSelectActive);
      this.tbInfo.Text = common_var.Lang.Str(common_const.phGenerationByChangeHint);
      this.btnOnAll.Content = common_var.Lang.StrLower(common_const.phEnableAll);
      this.btnOffAll.Content = common_var.Lang.StrLower(common_const.phDisableAll);
      this.colColName.Header = " " + common_var.Lang.Str(common_const.phColumnName) + ":";
      this.colOnChange.Header = " " + common_var.Lang.Str(common_const.phByChange) + ":";
    }

    /// <summary>
    /// Columns without a link are skipped, and `num` counts only the rows shown. For columns A, B
    /// and C where only B has no link, A is numbered 1 and C is numbered 2.
    /// </summary>
    private void RefreshColumns()
    {
      this.lvColumns.Items.Clear();
      if (this.editSource == null)
        return;
      var sdt = this.editSource.GetStiDataSource();
      if (sdt == null)
        return;
      int num = 1;
      for (int index = 0; index < sdt.Columns.Count; ++index)
      {
        var col = sdt.Columns[index];
        var link = this.editSource.FindLinkByColumnName(col.Name);
        if (link != null)
        {
          var item = new wndSelectActive.lvItemSelectActive(num, col, link);
          this.lvColumns.Items.Add(item);
          ++num;
        }
      }
    }

    private void btnOffAll_Click(object sender, RoutedEventArgs e)
    {
      for (int index = 0; index < this.lvColumns.Items.Count; ++index)
      {
        var item = (wndSelectActive.lvItemSelectActive)this.lvColumns.Items[index];
        var lnk = item.lnk;
        if (lnk != null)
        {
          lnk.Active = false;
          // The `active` property is computed from the link, so the list only shows the new state
          // after this notification.
          item.OnPropertyChanged("active");
        }
      }
    }

    private void btnOnAll_Click(object sender, RoutedEventArgs e)
    {
      for (int index = 0; index < this.lvColumns.Items.Count; ++index)
      {
        var item = (wndSelectActive.lvItemSelectActive)this.lvColumns.Items[index];
        var lnk = item.lnk;
        if (lnk != null)
        {
          lnk.Active = true;
          item.OnPropertyChanged("active");
        }
      }
    }

    private void lvColumns_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // `DataContext` is null when the double-click lands outside a row, and the `as` cast then
      // skips the toggle.
      var item = (e.OriginalSource as FrameworkElement).DataContext as wndSelectActive.lvItemSelectActive;
      if (item != null)
      {
        var lnk = item.lnk;
        if (lnk != null)
        {
          lnk.Active = !lnk.Active;
          item.OnPropertyChanged("active");
        }
      }
    }

    public class lvItemSelectActive : INotifyPropertyChanged
    {
      public void OnPropertyChanged(string propertyName)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      /// Starting the event with an empty handler lets `OnPropertyChanged` invoke it without a null
      /// check.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged = ((sender, e) => { });

      public lvItemSelectActive(int num, Stimulsoft.Report.Dictionary.StiDataColumn col, ssclib.link lnk)
      {
        this.num = num.ToString();
        this.col = col;
        this.lnk = lnk;
      }

      public string num { get; set; }

      public Stimulsoft.Report.Dictionary.StiDataColumn col { get; set; }

      public ssclib.link lnk { get; set; }

      public string name
      {
        get
        {
          return this.col.Name;
        }
      }

      /// <summary>
      /// Shows the localized "enabled" word for an active link and an empty string otherwise.
      /// </summary>
      public string active
      {
        get
        {
          if (this.lnk.Active)
            return common_var.Lang.StrLower(common_const.phEnabled);
          else
            return "";
        }
      }
    }
  }
}
