/*
 * Hosts an embedded report designer beside a tree of project variables, and wires its menus for
 * saving, sources, links and returning to the main window. The constructor sets the designer's
 * global options before any report is assigned. Window_Loaded then fills the tree and loads the
 * current report, and the designer's Loaded event restores the saved column split from an ini
 * file. A data refresh starts a background thread whose queries object reports each stage back
 * through onStartServerClb, which chains the next stage. syncPoint carries the dialog position
 * into those threads, and refreshTimer delays hiding the wait indicator.
 */
using ssclib;
using Stimulsoft.Base;
using Stimulsoft.Base.Theme;
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static ssclib.common_const;

namespace Reports
{
    /// <summary>
    /// Interaction logic for wndEditor.xaml
    /// </summary>
    public partial class wndEditor : Window
    {
        /// <summary>
        /// Screen position for dialogs raised by the background queries; it is written on the
        /// calling thread before each thread starts so doStartServer and doStartProject read the
        /// value meant for them.
        /// </summary>
        private Point syncPoint;
        /// <summary>
        /// One-shot timer that hides btnRefreshDataWait shortly after a refresh ends; it is null
        /// until the first refresh finishes.
        /// </summary>
        private DispatcherTimer refreshTimer;

        public wndEditor()
        {
            InitializeComponent();
            RefreshLanguage();
            // Published so other code, and the multi-add path below, can reach the designer to
            // refresh its dictionary.
            global.currentDesigner = this.StiDesignerControl1;

            StiLicense.Key = @"<STIMULSOFT_LICENSE_KEY>";
            StiUXTheme.ApplyNewTheme(StiThemeAppearance.Light, StiThemeAccentColor.Desert, System.Drawing.Color.Gray, true);
            StiUXTheme.ApplyNewIconSet(StiUIIconSet.FluentStandard, true);

            StiOptions.Localization.Load(common_var.stiLangFilePath);
            // With automatic synchronization off, variables added from the tree appear only after
            // the explicit InvokeRefreshDictionary call in AddVarMenuItem_Click.
            StiOptions.Dictionary.AutoSynchronize = StiAutoSynchronizeMode.None;

            StiOptions.Designer.CanCustomizeRibbon = false;

            StiOptions.Designer.Toolbars.StandardToolbar.ShowReportOpen = false;
            StiOptions.Designer.Toolbars.StandardToolbar.ShowReportNew = false;

            StiOptions.Designer.Ribbon.ShowTabLayout = true;
            StiOptions.Designer.Ribbon.ShowTabPage = true;
            StiOptions.Designer.Ribbon.ShowTabPreview = true;
            StiOptions.Designer.Ribbon.ShowTabHome = true;

            StiOptions.Designer.Ribbon.ShowMainMenuReportOpen = false;
            StiOptions.Designer.Ribbon.ShowMainMenuReportSave = false;
            StiOptions.Designer.Ribbon.ShowAbout = false;
            StiOptions.Designer.Ribbon.ShowHelp = false;
            StiOptions.Designer.Ribbon.ShowLocalizationMenu = false;
            StiOptions.Designer.Ribbon.ShowMainMenuClose = false;
            StiOptions.Designer.Ribbon.ShowMainMenuExit = false;
            StiOptions.Designer.Ribbon.ShowMainMenuNew = false;
            StiOptions.Designer.Ribbon.ShowMainMenuRecentFiles = false;
            StiOptions.Designer.Ribbon.ShowMainMenuReportNew = false;
            StiOptions.Designer.Ribbon.ShowMainMenuReportPreview = false;
            StiOptions.Designer.Ribbon.ShowMainMenuReportSaveAs = false;
            StiOptions.Designer.Ribbon.ShowMainMenuReportSetup = false;
            StiOptions.Designer.Ribbon.ShowQuickReportSave = false;
            StiOptions.Designer.Ribbon.ShowQuickReportOpen = false;
            StiOptions.Designer.Ribbon.ShowQuickReportSave = false;

            StiOptions.Designer.Ribbon.ShowOfficeButton = false;
            StiOptions.Designer.PropertyGrid.PropertyLevel = StiLevel.Professional;

            // These settings are written to the designer's settings store by the Save call, so
            // they persist beyond this window.
            StiSettings.Set("Designer", "BlocksScriptEditorByDefault", false);
            StiSettings.Set("StiDesignerOptions", "ShowCodeTab", true);
            StiSettings.Save();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the variable tree cannot be filled, the report is not loaded and the name label
            // keeps its designer value.
            if (!global.refreshVariables(this, tvVariables.Items)) return;

            // Only a zero result from Load hands the report to the designer; on any other result
            // the designer keeps whatever report it had, but the name label is still updated.
            if (global.currentReport.Load() == 0)
                this.StiDesignerControl1.Report = global.currentReport.Report;
            // A WPF Label treats a single underscore as an access-key marker, so each one is
            // doubled to show literally: "sales_day" becomes "sales__day" and displays as
            // "sales_day".
            tbReportName.Content = global.currentReport.ReportName.Replace("_", "__");
        }

        private void RefreshLanguage()
        {
            btnRefreshData.ToolTip = common_var.Lang.Str(phReadDataFromServer);
            miMenu.Header = common_var.Lang.StrUpper(phMenu);
            miSaveReport.Header = common_var.Lang.Str(phSave);
            miSaveAsReport.Header = common_var.Lang.Str(phSaveAs);
            miInMainMenu.Header = common_var.Lang.Str(phToMainMenu);
            miSources.Header = common_var.Lang.StrUpper(phSources);
            miLinks.Header = common_var.Lang.StrUpper(phLinks);
            lblVariables.Content = common_var.Lang.Str(phVariables);

            miAddVariable.Header = common_var.Lang.Str(phAddVariable);
            miLinkVariable.Header = common_var.Lang.Str(phBindToVariable);
            miAddToSource.Header = common_var.Lang.Str(phAddToSource);
            miAddGroupToSource.Header = common_var.Lang.Str(phAddGroupToSource);
        }

        private void tvVariables_ItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Enables context menu items by selection. One folder allows only the group command, one
        /// non-folder allows the other three, and a uniform multi-selection behaves the same except
        /// that linking stays off. An empty or mixed selection disables everything.
        /// </summary>
        private void tvVariables_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            treeViewItem[] items = tvVariables.SelectedItems.Cast<treeViewItem>().ToArray();

            if (items.Length == 0)
            {
                // Marking the event handled keeps the menu from opening; execution continues, and
                // with no items itemsType stays tvitNone, so every item is disabled below.
                e.Handled = true;
            }

            if (items.Length == 1)
            {
                Boolean isFolder = items[0].itemType == treeViewItemType.tvitFolder;
                miAddGroupToSource.IsEnabled = isFolder;
                miAddVariable.IsEnabled = !isFolder;
                miAddToSource.IsEnabled = !isFolder;
                miLinkVariable.IsEnabled = !isFolder;

                return;
            }

            // Accumulates the common type of the selection: the first item sets it, and any later
            // item of a different type turns it into tvitMixed and stops the scan.
            treeViewItemType itemsType = treeViewItemType.tvitNone;
            
            foreach(treeViewItem item in items)
            {
                if (itemsType != treeViewItemType.tvitNone)
                {
                    treeViewItemType curType = item.itemType;
                    // Archiving tags are folded into plain tags so a selection of [tvitTag,
                    // tvitTagArchiving] counts as one type, while [tvitFolder, tvitTag] becomes
                    // tvitMixed.
                    if (curType == treeViewItemType.tvitTagArchiving)
                        curType = treeViewItemType.tvitTag;

                    if (itemsType == curType) continue;

                    itemsType = treeViewItemType.tvitMixed;
                    break;
                }

                itemsType = item.itemType;
                if (itemsType == treeViewItemType.tvitTagArchiving)
                    itemsType = treeViewItemType.tvitTag;
            }

            if ((itemsType == treeViewItemType.tvitNone) || (itemsType == treeViewItemType.tvitMixed))
            {
                miAddGroupToSource.IsEnabled = false;
                miAddVariable.IsEnabled = false;
                miAddToSource.IsEnabled = false;
                miLinkVariable.IsEnabled = false;

                return;
            }

            Boolean isFolderType = itemsType == treeViewItemType.tvitFolder;
            miAddGroupToSource.IsEnabled = isFolderType;
            miAddVariable.IsEnabled = !isFolderType;
            miAddToSource.IsEnabled = !isFolderType;
            // Linking needs a single target variable, so it is never offered for several items
            // even when they share a type.
            miLinkVariable.IsEnabled = false;
        }

        private void AddVarMenuItem_Click(object sender, RoutedEventArgs e)
        {
            treeViewItem[] items = tvVariables.SelectedItems.Cast<treeViewItem>().ToArray();
            if (items.Length == 0) return;

            // PointFromScreen of the screen origin gives the window's screen offset negated, so
            // -screenPos below is the window's top-left on screen.
            Point screenPos = this.PointFromScreen(new Point(0, 0));
            Point menuScreenPos = cmVariables.PointToScreen(new Point(0, 0));
            Point treeScreenPos = tvVariables.PointToScreen(new Point(tvVariables.ActualWidth, 0));
            // The dialog is anchored horizontally at the right edge of the tree and vertically at
            // the top of the context menu.
            Point dialogPos = global.coordByDpi(this, treeScreenPos.X, menuScreenPos.Y);

            if (items.Length == 1)
            {
                // The tag is cast directly here, so a single selected item must carry a variable;
                // the multi-item path below uses a safe cast instead.
                wndAddVariable wnd = new wndAddVariable((ssclib.variable)items[0].tag, wndAddVariable.varActionType.vatAddVar);
                wnd.Owner = this;
                wnd.setCoord(dialogPos.X, dialogPos.Y, -screenPos.X, -screenPos.Y, this.ActualHeight);
                wnd.ShowDialog();

                return;
            }

            wndMessageBox wndQuestion = new wndMessageBox(common_var.Lang.Str(phAddMultipleVariables), common_var.Lang.Str(phWouldAddVariablesToReport),
                                                          mbIconType.mbiInfo, mbButtonsType.mbbYesNo);
            wndQuestion.Owner = this;
            wndQuestion.setCoord(dialogPos.X, dialogPos.Y, -screenPos.X, -screenPos.Y, this.ActualHeight);
            wndQuestion.ShowDialog();

            // Any answer but Yes abandons the bulk add without changes.
            if (wndQuestion.result != mbResultType.mbrYes) return;

            foreach (treeViewItem itm in items)
            {
                variable v = itm.tag as variable;
                // Items without a variable tag are skipped, and so are names already in the
                // report; names are trimmed both for lookup and for adding, so " temp " and "temp"
                // collide.
                if ((v == null) || (global.currentReport.FindVariableByName(v.Name.Trim()) != null)) continue;

                global.AddReportVariable(v, v.Name.Trim(), false, false);
            }

            // One dictionary refresh after the loop covers all variables added in it.
            global.currentDesigner.InvokeRefreshDictionary();            
        }

        private void LinkVarMenuItem_Click(object sender, RoutedEventArgs e)
        {
            treeViewItem[] items = tvVariables.SelectedItems.Cast<treeViewItem>().ToArray();
            if (items.Length == 0) return;

            // Only a single selection is handled; with several items the handler does nothing.
            if (items.Length == 1)
            {
                wndAddVariable wnd = new wndAddVariable((ssclib.variable)items[0].tag, wndAddVariable.varActionType.vatLinkVar);
                wnd.Owner = this;

                Point screenPos = this.PointFromScreen(new Point(0, 0));
                Point menuScreenPos = cmVariables.PointToScreen(new Point(0, 0));
                Point treeScreenPos = tvVariables.PointToScreen(new Point(tvVariables.ActualWidth, 0));
                Point dialogPos = global.coordByDpi(this, treeScreenPos.X, menuScreenPos.Y);
                wnd.setCoord(dialogPos.X, dialogPos.Y, -screenPos.X, -screenPos.Y, this.ActualHeight);
                wnd.ShowDialog();

                return;
            }
        }

        private void AddGroupMenuItem_Click(object sender, RoutedEventArgs e)
        {
            treeViewItem[] items = tvVariables.SelectedItems.Cast<treeViewItem>().ToArray();
            if (items.Length == 0) return;

            // The selection is passed by ref, so the dialog can replace the array it works on.
            wndAddSourceCol wnd = new wndAddSourceCol(ref items, wndAddSourceCol.sourceColMode.semAdd);

            wnd.Owner = this;

            Point screenPos = this.PointFromScreen(new Point(0, 0));
            Point menuScreenPos = cmVariables.PointToScreen(new Point(0, 0));
            Point treeScreenPos = tvVariables.PointToScreen(new Point(tvVariables.ActualWidth, 0));
            Point dialogPos = global.coordByDpi(this, treeScreenPos.X, menuScreenPos.Y);
            wnd.setCoord(dialogPos.X, dialogPos.Y, -screenPos.X, -screenPos.Y, this.ActualHeight);
            wnd.ShowDialog();
        }

        private void miAddToSource_Click(object sender, RoutedEventArgs e)
        {
            treeViewItem[] items = tvVariables.SelectedItems.Cast<treeViewItem>().ToArray();
            if (items.Length == 0) return;

            wndAddSourceCol wnd = new wndAddSourceCol(ref items, wndAddSourceCol.sourceColMode.semAdd);

            wnd.Owner = this;

            Point screenPos = this.PointFromScreen(new Point(0, 0));
            Point menuScreenPos = cmVariables.PointToScreen(new Point(0, 0));
            Point treeScreenPos = tvVariables.PointToScreen(new Point(tvVariables.ActualWidth, 0));
            Point dialogPos = global.coordByDpi(this, treeScreenPos.X, menuScreenPos.Y);
            wnd.setCoord(dialogPos.X, dialogPos.Y, -screenPos.X, -screenPos.Y, this.ActualHeight);
            wnd.ShowDialog();            
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Tag is set to 1 by miInMainMenu_Click when returning to the main window, which lets
            // the close go through without the exit prompt.
            if (this.Tag != null && (int)this.Tag == 1)
                return;

            // The close is cancelled up front and re-allowed only when the user picks Exit.
            e.Cancel = true;

            wndMessageBox wndExitQuestion = new wndMessageBox(common_var.Lang.Str(phExit) + "?", common_var.Lang.Str(phWantExitHint), mbIconType.mbiInfo, mbButtonsType.mbbExitCancel);
            wndExitQuestion.Owner = this;
            wndExitQuestion.ShowDialog();
            if (wndExitQuestion.result == mbResultType.mbrExit)
            {
                // The flag is raised before closing the owner so code that checks appClosed during
                // the owner's close sees the application is ending.
                common_var.appClosed = true;
                e.Cancel = false;
                this.Owner.Close();
                Application.Current.Shutdown();
            }
        }

        private void miSources_Click(object sender, RoutedEventArgs e)
        {
            wndSources wnd = new wndSources();
            wnd.Owner = this;

            // The dialog is placed under the clicked menu item only when the sender is a MenuItem;
            // from other senders it opens at its own default position.
            if (sender is System.Windows.Controls.MenuItem)
            {
                System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
                Point pointLocation = mi.PointToScreen(new Point(0d, mi.ActualHeight));
                wnd.setCoord(global.coordByDpi(this, pointLocation.X, pointLocation.Y));
            }

            wnd.ShowDialog();
        }

        private void miInMainMenu_Click(object sender, RoutedEventArgs e)
        {
            wndMessageBox wndSaveQuestion = new wndMessageBox(common_var.Lang.Str(phSaveChanges) + "?", common_var.Lang.Str(phSaveChangesToReport), mbIconType.mbiInfo, mbButtonsType.mbbYesNoCancel);
            wndSaveQuestion.Owner = this;

            Point pointLocation = miMenu.PointToScreen(new Point(0d, miMenu.ActualHeight));
            wndSaveQuestion.setCoord(global.coordByDpi(this, pointLocation.X, pointLocation.Y));
            wndSaveQuestion.ShowDialog();

            // On Yes a nonzero Save result aborts, leaving the editor open with the unsaved
            // report.
            if (wndSaveQuestion.result == mbResultType.mbrYes)
            {
                if (global.currentReport.Save() != 0)
                    return;
            }

            // Any result other than the enum's default value returns to the main window; Tag = 1
            // makes Window_Closing skip its exit prompt.
            if (wndSaveQuestion.result != default(mbResultType))
            {
                this.Tag = 1;
                this.Owner.Show();
                this.Close();
            }
        }

        private void miSaveReport_Click(object sender, RoutedEventArgs e)
        {
            // The Save result is ignored here, unlike in miInMainMenu_Click.
            global.currentReport.Save();
        }

        private void miLinks_Click(object sender, RoutedEventArgs e)
        {
            wndLinks wnd = new wndLinks();
            wnd.Owner = this;

            if (sender is System.Windows.Controls.MenuItem)
            {
                System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
                Point pointLocation = mi.PointToScreen(new Point(0d, mi.ActualHeight));
                wnd.setCoord(global.coordByDpi(this, pointLocation.X, pointLocation.Y));
            }

            wnd.ShowDialog();
        }

        private void miSaveAsReport_Click(object sender, RoutedEventArgs e)
        {
            wndSaveAs wnd = new wndSaveAs();
            wnd.Owner = this;

            System.Windows.Controls.MenuItem mi = this.miMenu;
            Point pointLocation = mi.PointToScreen(new Point(0d, mi.ActualHeight));
            wnd.setCoord(global.coordByDpi(this, pointLocation.X, pointLocation.Y));
            wnd.ShowDialog();

            // Save As may rename the report, so the label is rebuilt afterwards with underscores
            // doubled as in Window_Loaded.
            tbReportName.Content = global.currentReport.ReportName.Replace("_", "__");
        }

        private void StiDesignerControl1_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the default star weight of the variables column; loadSettings then overrides it
            // when saved widths exist.
            this.colVariables.Width = new GridLength(19, GridUnitType.Star);
            loadSettings();
        }

        /// <summary>
        /// Callback that drives the refresh sequence: ssrError shows the error, ssrDoneStartServer
        /// launches the project-start thread, and ssrDoneStartProject reads the data. It runs on
        /// whatever thread the queries object calls it from.
        /// </summary>
        public void onStartServerClb(queries.serverStartResult result, string errorText)
        {
            Point pointLocation = this.btnRefreshData.PointToScreen(new Point(0d, this.btnRefreshData.ActualHeight));
            // Dialogs open just below the refresh button, shifted 8 left and 4 down before DPI
            // conversion.
            pointLocation = global.coordByDpi(this, pointLocation.X - 8, pointLocation.Y + 4);

            if (result == queries.serverStartResult.ssrError)
            {
                setBtnRefreshDataState(false);

                wndMessageBox wndError = new wndMessageBox(common_var.Lang.Str(phError), errorText, mbIconType.mbiWarning, mbButtonsType.mbbOK);
                wndError.Owner = this;
                wndError.setCoord(pointLocation);
                wndError.ShowDialog();
                return;
            }

            if (result == queries.serverStartResult.ssrDoneStartServer)
            {
                // When CheckMutex returns false for the name built from the current project, the
                // user is asked whether to start the project; declining resets the button and ends
                // the sequence.
                if (!ssclib.common_var.CheckMutex(@"Global\739F-4B17-A64F-BC9F3FEB5CBE-" + global.currentProjectName))
                {
                    wndMessageBox wndQues = new wndMessageBox(common_var.Lang.Str(phRunProject) + "?", common_var.Lang.Str(phProjectNotRunning),
                                                              mbIconType.mbiInfo, mbButtonsType.mbbYesNo);
                    wndQues.Owner = this;
                    wndQues.setCoord(pointLocation);
                    wndQues.ShowDialog();
                    if (wndQues.result != mbResultType.mbrYes)
                    {
                        setBtnRefreshDataState(false);
                        return;
                    }
                }

                // syncPoint is set before the thread starts so doStartProject reads this position.
                syncPoint = pointLocation;
                Thread clientStartProjectThread = new Thread(doStartProject);
                clientStartProjectThread.Start();
            }

            if (result == queries.serverStartResult.ssrDoneStartProject)
            {
                try
                {
                    queries q = new queries(this, pointLocation);
                    // The same callback is passed again, so the data read reports back through
                    // this method.
                    q.readDataFromServer(new queries.startServerCallback(onStartServerClb));
                }
                finally
                {
                    // The finally block re-enables the button even if creating queries or reading
                    // the data throws.
                    setBtnRefreshDataState(false);
                }

                return;
            }
        }

        private void doStartServer()
        {
            queries q = new queries(this, syncPoint);
            q.startServer(new queries.startServerCallback(onStartServerClb));
        }

        private void doStartProject()
        {
            queries q = new queries(this, syncPoint);
            q.startProject(new queries.startServerCallback(onStartServerClb));
        }

        /// <summary>
        /// With true, disables the button, shows the wait indicator and stops any pending hide.
        /// With false, re-enables the button and schedules the indicator to hide about 75 ms later.
        /// </summary>
        private void setBtnRefreshDataState(Boolean waitState)
        {
            if (waitState)
            {
                btnRefreshData.IsEnabled = false;
                btnRefreshDataWait.Visibility = Visibility.Visible;
                if (refreshTimer != null) refreshTimer.Stop();
                return;
            }

            btnRefreshData.IsEnabled = true;
            RefreshTimerCreate();
        }

        /// <summary>
        /// Stopping the previous timer first means only the newest timer can hide the indicator;
        /// the old timer object is dropped while still stopped.
        /// </summary>
        private void RefreshTimerCreate()
        {
            if (refreshTimer != null) refreshTimer.Stop();

            refreshTimer = new DispatcherTimer();
            refreshTimer.Interval = TimeSpan.FromMilliseconds(75);
            refreshTimer.Tick += RefreshTimerTick;
            refreshTimer.Start();

        }

        private void RefreshTimerTick(object sender,EventArgs e)
        {
            // Stopping in the tick makes the timer fire once.
            if (refreshTimer != null) refreshTimer.Stop();
            btnRefreshDataWait.Visibility = Visibility.Hidden;
        }

        public void GetDataFromServer()
        {
            setBtnRefreshDataState(true);

            Point pointLocation = this.btnRefreshData.PointToScreen(new Point(0d, this.btnRefreshData.ActualHeight));
            // The position is computed here on the UI thread, before the worker starts, because
            // the worker reads syncPoint.
            syncPoint = global.coordByDpi(this, pointLocation.X - 8, pointLocation.Y + 4);

            Thread clientStartServerThread = new Thread(doStartServer);
            clientStartServerThread.Start();
        }

        private void miRefreshData_Click(object sender, RoutedEventArgs e)
        {
            GetDataFromServer();
        }

        private void loadSettings()
        {
            // The path is plain concatenation, so pthProgramData must end with a directory
            // separator.
            string pthFile = common_var.pthProgramData + @"ReportSettings.ini";

            if (!File.Exists(pthFile))
                return;

            try
            {
                ssclib.ini ini = new ssclib.ini(pthFile);

                // Invariant culture makes the stored weights read back the same in every locale,
                // for example "19.5" and not "19,5". A missing or unparsable value jumps to the
                // empty catch; if the first width parsed, it stays applied.
                double width = double.Parse(ini.GetSetting("common", "colVarWidth"), CultureInfo.InvariantCulture);
                this.colVariables.Width = new GridLength(width, GridUnitType.Star);

                width = double.Parse(ini.GetSetting("common", "colContentWidth"), CultureInfo.InvariantCulture);
                this.colContent.Width = new GridLength(width, GridUnitType.Star);
            }
            catch
            {
            }

            return;
        }

        private void saveSplitSettings(double varWidth, double contentWidth)
        {
            string pthFile = common_var.pthProgramData + @"ReportSettings.ini";

            // An empty file is created first so the ini object has a file to open; if creation
            // fails, the widths are not saved.
            if (!File.Exists(pthFile))
            {
                try
                {
                    File.Create(pthFile).Close();
                }
                catch
                {
                    return;
                }
            }

            try
            {
                if (File.Exists(pthFile))
                {
                    ssclib.ini ini = new ssclib.ini(pthFile);
                    // The values are the columns' star weights and are written in invariant
                    // culture to match loadSettings.
                    ini.AddSetting("common", "colVarWidth", varWidth.ToString(CultureInfo.InvariantCulture));
                    ini.AddSetting("common", "colContentWidth", contentWidth.ToString(CultureInfo.InvariantCulture));
                    ini.SaveSettings();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves the split after each drag of the splitter so the next designer load restores it.
        /// </summary>
        private void gpSplit_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            saveSplitSettings(this.colVariables.Width.Value, this.colContent.Width.Value);
        }
    }
}
