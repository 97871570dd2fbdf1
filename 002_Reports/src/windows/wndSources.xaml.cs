/*
 * Lists the current report's data sources and lets the user add, edit or delete them. Each row is
 * an `lvItemSource` that turns the source's settings into display text when it is built. After
 * every add, edit or delete, the whole list is rebuilt from `SourceList` so the rows match the
 * current data. Adding and editing both open `wndEditSource` as a modal dialog, and deleting also
 * asks the designer to refresh its dictionary.
 */
using ssclib;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Reports
{
  /// <summary>
  /// A snapshot of one source for display. Its strings are copied when the row is built, so the
  /// list has to be rebuilt to show any changes.
  /// </summary>
  public class lvItemSource
  {
    public lvItemSource(int num, source src)
    {
      this.src = src;
      this.num = num;
      this.sourceName = src.SourceName;
      // Sources whose periodic kind matches none of the three constants are shown as "---".
      string typeText = "---";
      switch (src.Periodic)
      {
        case common_const.ST_PERIODIC:
          typeText = common_var.Lang.StrLower(common_const.phPeriodic);
          break;
        case common_const.ST_MESSAGES:
          typeText = common_var.Lang.StrLower(common_const.phMessages);
          break;
        case common_const.ST_ON_CHANGE:
          typeText = common_var.Lang.StrLower(common_const.phByChange);
          break;
      }
      string intervalText = "";
      // Only periodic sources show an interval name; every other kind leaves that column empty.
      if (src.Periodic == common_const.ST_PERIODIC)
        intervalText = src.IntervalName;
      this.typeName = typeText;
      this.varBeginName = src.BeginName;
      this.varEndName = src.EndName;
      this.varIntervalName = intervalText;
    }

    public source src { get; set; }

    public int num { get; set; }

    public string sourceName { get; set; }

    public string typeName { get; set; }

    public string varBeginName { get; set; }

    public string varEndName { get; set; }

    public string varIntervalName { get; set; }
  }

  /// <summary>
  /// Окно управления коллекцией источников данных
  /// </summary>
  public partial class wndSources : Window
  {
    public void setCoord(Point coord)
    {
      this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
      this.Left = coord.X;
      this.Top = coord.Y;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      this.RefreshSources();
    }

    private void RefreshLanguage()
    {
      this.Title = common_var.Lang.Str(common_const.phDataSourceEditor);
      this.tbNewSource.Text = common_var.Lang.StrUpper(common_const.phNewDataSource);
      this.btnChange.Content = common_var.Lang.StrUpper(common_const.phChange);
      this.btnDelete.Content = common_var.Lang.StrUpper(common_const.phDelete);
      this.colSource.Header = " " + common_var.Lang.Str(common_const.phSource);
      this.colType.Header = " " + common_var.Lang.Str(common_const.phType);
      this.colBegin.Header = " " + common_var.Lang.Str(common_const.phStart);
      this.colEnd.Header = " " + common_var.Lang.Str(common_const.phEnd);
      this.colInterval.Header = " " + common_var.Lang.Str(common_const.phInterval);
    }

    public wndSources()
    {
      this.InitializeComponent();
      this.RefreshLanguage();
    }

    /// <summary>
    /// The buttons are turned off here because the rebuilt list has no selection. Numbering starts
    /// at 1, following the order of `SourceList`.
    /// </summary>
    private void RefreshSources()
    {
      this.lvSources.Items.Clear();
      this.btnChange.IsEnabled = false;
      this.btnDelete.IsEnabled = false;
      for (int index = 0; index < global.currentReport.SourceList.Count; ++index)
      {
        source srcClass = global.currentReport.SourceList[index];
        this.lvSources.Items.Add(new lvItemSource(index + 1, srcClass));
      }
    }

    private void btnNewSource_Click(object sender, RoutedEventArgs e)
    {
      var _wndSource = new wndEditSource(wndEditSource.sourceEditMode.semAdd);
      _wndSource.Owner = this;
      _wndSource.ShowDialog();
      this.RefreshSources();
    }

    private void lvSources_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Change needs exactly one selected source, while Delete works on one or more.
      this.btnChange.IsEnabled = this.lvSources.SelectedItems.Count == 1;
      this.btnDelete.IsEnabled = this.lvSources.SelectedItems.Count > 0;
    }

    private void btnDelete_Click(object sender, RoutedEventArgs e)
    {
      if (this.lvSources.SelectedItems.Count == 0)
        return;
      string question = common_var.Lang.Str(common_const.phDeleteSourcesConfirm);
      // With several rows selected, only the general confirmation text is shown. With one row, the
      // per-source question is added and `%src_name%` is replaced by that source's name; if the
      // row has no source, the placeholder stays in the text.
      if (this.lvSources.SelectedItems.Count == 1)
      {
        question = question + common_var.Lang.Str(common_const.phWantDeleteSource) + " \"%src_name%\"?";
        var lvItem = (lvItemSource)this.lvSources.SelectedItems[0];
        if (lvItem.src != null)
          question = question.Replace("%src_name%", lvItem.src.SourceName);
      }
      var _wnd = new wndMessageBox(common_var.Lang.Str(common_const.phDelete) + "?", question, common_const.mbIconType.mbiQuestion, common_const.mbButtonsType.mbbYesNo);
      _wnd.Owner = this;
      _wnd.ShowDialog();
      if (_wnd.result == mbResultType.mbrYes)
      {
        // The rows stay selected during this loop because the list is only rebuilt after it ends.
        for (int i = 0; i < this.lvSources.SelectedItems.Count; ++i)
        {
          var lvItem = (lvItemSource)this.lvSources.SelectedItems[i];
          var sc = lvItem.src;
          if (lvItem.src != null)
          {
            global.currentReport.DeleteSource(ref sc);
          }
        }
      }
      // The list and the designer dictionary are refreshed even when the user answers No.
      RefreshSources();
      global.currentDesigner.InvokeRefreshDictionary();
    }

    private void lvSources_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      FrameworkElement frameworkElement = e.OriginalSource as FrameworkElement;
      if (!(frameworkElement.DataContext is lvItemSource))
        return;
      this.btnChange_Click(sender, null);
    }

    private void btnChange_Click(object sender, RoutedEventArgs e)
    {
      if (this.lvSources.SelectedItems.Count != 1)
        return;
      source sourceClass = ((lvItemSource)this.lvSources.SelectedItems[0]).src;
      var _wnd = new wndEditSource(wndEditSource.sourceEditMode.semEdit);
      _wnd.Owner = this;
      // The dialog receives the source object that the row refers to, and the list is rebuilt
      // after the dialog closes.
      _wnd.setSource(ref sourceClass);
      _wnd.ShowDialog();
      this.RefreshSources();
    }

        private void lvSources_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key uses the same path as the Delete button, which returns at once when
            // nothing is selected.
            if (e.Key == Key.Delete)
                this.btnDelete_Click(sender, null);
        }
    }
}
