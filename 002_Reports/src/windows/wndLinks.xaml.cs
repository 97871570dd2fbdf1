/*
 * Lists the links of the current report in two tabs and lets the user delete or edit them: one tab
 * holds links owned by the report's sources, the other holds links owned by the report itself.
 * Each tab's list view is rebuilt from global.currentReport by its Refresh method on load and
 * after every delete or edit, and a rebuild also clears the selection and disables both buttons.
 * Selection changes re-enable the buttons. The Delete key and double-click route into the same
 * delete and change handlers, which choose the list to act on from the selected tab rather than
 * from the sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ssclib;

namespace Reports
{
    /// <summary>
    /// Логика взаимодействия для wndLinks.xaml
    /// </summary>
    public partial class wndLinks : Window
    {
        // --------------------------------------------------------------------
        public class lvItemSourceLink
        {
            /// <summary>
            /// Row model for the sources list. It pairs a link with the source that owns it, so
            /// deletion and editing can go through that source; num is the 1-based row number kept
            /// as text for display.
            /// </summary>
            public lvItemSourceLink(int num, ref source src, ref link lnk)
            {
                this.num = num.ToString(); this.src = src; this.lnk = lnk;
            }

            public string num { get; set; }
            public source src { get; set; }
            public link lnk { get; set; }

            /// <summary>
            /// These display properties read through src and lnk on every access rather than
            /// storing the text.
            /// </summary>
            public string sourceName { get { return src.SourceName; } }
            public string reportVarName { get { return lnk.ReportVarName; } }
            public string argumentAsStr { get { return lnk.ArgumentAsStr(); } }
            public string projectVarName
            {
                get
                {
                    // Shows three dashes when the link has no project variable.
                    string res = "---";
                    variable projVar = lnk.getProjectVar();
                    if (projVar != null) { res = projVar.Name; }
                    return res;
                }
            }
            public string procTypeAsStr
            {
                get
                {
                    string res = "";
                    // Left empty unless the source's Periodic value equals ST_PERIODIC.
                    if (src.Periodic == common_const.ST_PERIODIC) { res = lnk.ProcTypeAsStr(); }
                    return res;
                }
            }
        }

        // --------------------------------------------------------------------
        public class lvItemVarLink
        {
            /// <summary>
            /// Row model for the variables list, for links held directly by the report rather than
            /// by one of its sources.
            /// </summary>
            public lvItemVarLink(int num, ref link lnk)
            { this.num = num.ToString(); this.lnk = lnk; }

            public string num { get; set; }
            public link lnk { get; set; }

            public string linkTypeAsStr { get { return lnk.DynamicAsStr(); } }
            public string reportVarName { get { return lnk.ReportVarName; } }
            public string projectVarName
            {
                get
                {
                    string res = "---";
                    variable projVar = lnk.getProjectVar();
                    if (projVar != null) { res = projVar.Name; }
                    return res;
                }
            }
        }

        public wndLinks()
        { InitializeComponent();

            RefreshLanguage();
        }

        /// --------------------------------------------------------------------
        public void setCoord(System.Windows.Point coord)
        {
            // Manual is needed for Left and Top to take effect. Call this before the window is
            // shown, because WPF applies the startup location only when the window opens.
            WindowStartupLocation = WindowStartupLocation.Manual;

            Left = coord.X;
            Top = coord.Y;
        }

        // --------------------------------------------------------------------
        private void RefreshLanguage()
        {
            // Called only from the constructor, so the texts follow the language active when the
            // window is created; a later language change does not reach an open window.
            Title = common_var.Lang.Str(common_const.phLinkEditor);
            tabSources.Header = common_var.Lang.Str(common_const.phSources);
            tabVariables.Header = common_var.Lang.Str(common_const.phVariables);

            colSource.Header = " " + common_var.Lang.Str(common_const.phSource);
            colColumn.Header = " " + common_var.Lang.Str(common_const.phColumn);
            colLink.Header = " " + common_var.Lang.Str(common_const.phAssociatedHe);
            colProcessing.Header = " " + common_var.Lang.Str(common_const.phProcessingType);
            colArgument.Header = " " + common_var.Lang.Str(common_const.phGet);

            colReportVar.Header = " " + common_var.Lang.Str(common_const.phReportVariable);
            colProjectVar.Header = " " + common_var.Lang.Str(common_const.phProjectVariable);
            colDynamic.Header = " " + common_var.Lang.Str(common_const.phType);

            btnDelete.Content = common_var.Lang.StrUpper(common_const.phDelete);
            btnChange.Content = common_var.Lang.StrUpper(common_const.phChange);
        }

        /// --------------------------------------------------------------------
        private void RefreshVarLinks()
        {
            // Clearing the list and disabling both buttons drops any selection on every rebuild,
            // so the buttons stay off until the user selects again.
            lvVariables.Items.Clear();

            btnChange.IsEnabled = false;
            btnDelete.IsEnabled = false;

            for (int i = 0; i < global.currentReport.LinkList.Count; i++)
            {
                link l = global.currentReport.LinkList[i];
                // Numbers follow the position in the report's LinkList, starting at 1.
                lvItemVarLink item = new lvItemVarLink(i + 1, ref l);
                lvVariables.Items.Add(item);
            }
        }

        /// --------------------------------------------------------------------
        private void RefreshSourceLinks()
        {
            lvSources.Items.Clear();

            btnChange.IsEnabled = false;
            btnDelete.IsEnabled = false;

            // One running counter spans all sources, so numbering continues from source to source.
            // With two links in the first source and three in the second, the second source's rows
            // get 3, 4 and 5.
            int num = 1;
            for (int i = 0; i < global.currentReport.SourceList.Count; i++)
            {
                source s = global.currentReport.SourceList[i];
                for (int j = 0; j < s.LinkList.Count; j++)
                {
                    link l = s.LinkList[j];
                    lvItemSourceLink item = new lvItemSourceLink(num, ref s, ref l);
                    lvSources.Items.Add(item);

                    num++;
                }
            }
        }

        /// --------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both lists are filled once the window is loaded, since the constructor only sets
            // texts.
            RefreshSourceLinks();
            RefreshVarLinks();
        }

        /// --------------------------------------------------------------------
        private void lvSources_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Change needs exactly one selected row, while Delete accepts one or more.
            btnChange.IsEnabled = lvSources.SelectedItems.Count == 1;
            btnDelete.IsEnabled = lvSources.SelectedItems.Count > 0;
        }

        /// --------------------------------------------------------------------
        private void lvVariables_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnChange.IsEnabled = lvVariables.SelectedItems.Count == 1;
            btnDelete.IsEnabled = lvVariables.SelectedItems.Count > 0;
        }

        /// --------------------------------------------------------------------
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The selected tab decides which list is acted on, so a call from the Delete key with
            // null arguments behaves the same as a button click.
            if (tabMain.SelectedItem == tabSources && lvSources.SelectedItems.Count > 0)
            {
                string strTitle = common_var.Lang.Str(common_const.phWantRemoveLink) + "?";
                // With several rows the prompt switches to the plural phrase and appends the
                // count; three selected rows give the phrase followed by " (3)?".
                if (lvSources.SelectedItems.Count > 1)
                {
                    strTitle = common_var.Lang.Str(common_const.phWantRemoveLinks) +
                               " (" + lvSources.SelectedItems.Count.ToString() + ")?";
                }

                wndMessageBox msgBox = new
                    wndMessageBox(common_var.Lang.Str(common_const.phDelete) + "?", strTitle,
                                  common_const.mbIconType.mbiQuestion, common_const.mbButtonsType.mbbOKCancel)
                { Owner = this };
                msgBox.ShowDialog();
                if (msgBox.result == mbResultType.mbrOK)
                {
                    // Each link is removed through its own owning source. The list view holds
                    // items added by hand and keeps them until RefreshSourceLinks rebuilds it
                    // below, so the selection walked here stays the same during the loop.
                    for (int i = 0; i < lvSources.SelectedItems.Count; i++)
                    {
                        lvItemSourceLink item = (lvItemSourceLink)lvSources.SelectedItems[i];
                        link lnk = item.lnk;
                        item.src.DeleteLink(ref lnk);
                    }
                }

                // Runs whether or not the user confirmed, so a cancelled delete still clears the
                // selection and disables the buttons.
                RefreshSourceLinks();
            }
            if (tabMain.SelectedItem == tabVariables && lvVariables.SelectedItems.Count > 0)
            {
                string strTitle = common_var.Lang.Str(common_const.phWantRemoveLink) + "?";
                if (lvVariables.SelectedItems.Count > 1)
                {
                    strTitle = common_var.Lang.Str(common_const.phWantRemoveLinks) +
                               " (" + lvVariables.SelectedItems.Count.ToString() + ")?";
                }

                wndMessageBox msgBox = new
                    wndMessageBox(common_var.Lang.Str(common_const.phDelete) + "?", strTitle,
                                  common_const.mbIconType.mbiQuestion, common_const.mbButtonsType.mbbOKCancel)
                { Owner = this };
                msgBox.ShowDialog();
                if (msgBox.result == mbResultType.mbrOK)
                {
                    for (int i = 0; i < lvVariables.SelectedItems.Count; i++)
                    {
                        lvItemVarLink item = (lvItemVarLink)lvVariables.SelectedItems[i];
                        link lnk = item.lnk;
                        // Report-level links are removed through the report itself, not through a
                        // source.
                        global.currentReport.DeleteLink(ref lnk);
                    }
                }

                RefreshVarLinks();
            }
        }

        /// --------------------------------------------------------------------
        private void tabMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so selection changes in the list views
            // inside the tabs also arrive here. Only a real tab switch, whose source is the
            // TabControl, disables the buttons.
            if (e.Source is TabControl)
            {
                btnChange.IsEnabled = false;
                btnDelete.IsEnabled = false;
            }
        }


        // -----------------------------------------------------------------------------
        private void lvSources_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Passes null for the event arguments; btnDelete_Click does not read them.
                btnDelete_Click(sender, null);
            }
        }

        // -----------------------------------------------------------------------------
        private void lvVariables_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                btnDelete_Click(sender, null);
            }
        }

        // -----------------------------------------------------------------------------
        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            if (tabMain.SelectedItem == tabSources && lvSources.SelectedItems.Count == 1)
            {
                lvItemSourceLink item = (lvItemSourceLink)lvSources.SelectedItems[0];

                source src = item.src;
                link lnk = item.lnk;
                // Source links are edited in the source-column window in edit mode, which receives
                // the owning source and the link. The list is rebuilt after the dialog closes,
                // whatever the outcome.
                wndAddSourceCol wnd = new wndAddSourceCol(lnk.getProjectVar(), wndAddSourceCol.sourceColMode.semEdit) { Owner = this};
                wnd.setEditParams(ref src, ref lnk);
                wnd.ShowDialog();

                RefreshSourceLinks();
            }
            if (tabMain.SelectedItem == tabVariables && lvVariables.SelectedItems.Count == 1)
            {
                lvItemVarLink item = (lvItemVarLink)lvVariables.SelectedItems[0];

                link lnk = item.lnk;
                // Report-level links use their own editor window, which receives only the link.
                wndEditLink wnd = new wndEditLink(lnk) { Owner = this };
                wnd.ShowDialog();

                RefreshVarLinks();
            }
        }

        /// --------------------------------------------------------------------
        private void lvSources_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is a row item only when the click lands on a row,
            // so double-clicks on empty space or on headers do nothing.
            if (((FrameworkElement)e.OriginalSource).DataContext is lvItemSourceLink) { btnChange_Click(sender, null); }
        }

        /// --------------------------------------------------------------------
        private void lvVariables_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (((FrameworkElement)e.OriginalSource).DataContext is lvItemVarLink) { btnChange_Click(sender, null); }
        }
    }
}
