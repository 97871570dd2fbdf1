/*
 * Shows the message-group tree and returns the chosen group to the caller through its public
 * fields. Every selection change copies the group's id, name and tag. Apply or a double-click on a
 * selected node sets the apply flag and closes the window. When the window closes without that
 * flag, `groupId` is reset to `long.MinValue`.
 */
using ssclib;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Reports
{
  public partial class wndSelectMsgGroup : Window
  {
    /// <summary>
    /// `long.MinValue` marks that no group was applied: it is both the starting value and the value
    /// set on a close without apply.
    /// </summary>
    public long groupId = long.MinValue;
    public string groupName = "";
    public int groupTag = 0;
    private bool closeWithApply = false;

    public wndSelectMsgGroup()
    {
      InitializeComponent();
      RefreshLanguage();
    }

    private void RefreshLanguage()
    {
      this.Title = common_var.Lang.Str(common_const.phSelectGroup);
      this.lblInfo.Text = common_var.Lang.Str(common_const.phSelectMsgGroupHint);
      this.btnApply.Content = common_var.Lang.StrUpper(common_const.phApply);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      Reports.global.refreshMessageGroups(this, tvGroups.Items);
    }

    private void tvGroups_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
    {
      var tree = sender as TreeView;
      if (tree != null)
      {
        var tvItem = tree.SelectedItem as treeViewItem;
        if (tvItem != null)
        {
          this.groupId = tvItem.id;
          this.groupName = tvItem.name;
          // This is an unboxing cast, so the node's tag must hold a boxed `int`.
          this.groupTag = (int)tvItem.tag;
        }
      }
    }

    private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs args)
    {
      var tvItem = sender as TreeViewItem;
      if (tvItem != null && tvItem.IsSelected && tvItem.DataContext is treeViewItem)
      {
        closeWithApply = true;
        Close();
      }
    }

    private void btnApply_Click(object sender, RoutedEventArgs e)
    {
      closeWithApply = true;
      Close();
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      if (!closeWithApply)
      {
        // Only `groupId` is reset here. `groupName` and `groupTag` keep the last selected node's
        // values.
        this.groupId = long.MinValue;
      }
    }
  }
}
