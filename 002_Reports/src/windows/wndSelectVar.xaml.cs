/*
 * Shows the variables tree and returns the variable the user double-clicks through `selectedVar`.
 * Nodes whose tag is not a variable, such as grouping nodes, are ignored.
 */
using ssclib;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Reports
{
  public partial class wndSelectVar : Window
  {
    /// <summary>
    /// Stays null if the window is closed without double-clicking a variable.
    /// </summary>
    public variable selectedVar;

    public wndSelectVar()
    {
      this.InitializeComponent();
      this.RefreshLanguage();
    }

    private void RefreshLanguage()
    {
      this.Title = common_var.Lang.Str(common_const.phVariableSelection);
      this.lblInfo.Text = common_var.Lang.Str(common_const.phSelectVariableHint);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      global.refreshVariables(this, this.tvVariables.Items);
    }

    private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs args)
    {
      var tvItem = sender as TreeViewItem;
      // The `IsSelected` test limits the action to the clicked node; the same double-click event
      // also reaches its parent tree items as it bubbles up.
      if (tvItem != null && tvItem.IsSelected)
      {
        var tvii = tvItem.DataContext as treeViewItem;
        if (tvii != null)
        {
          var variable = tvii.tag as variable;
          if (variable != null)
          {
            this.selectedVar = variable;
            this.Close();
          }
        }
      }
    }
  }
}
