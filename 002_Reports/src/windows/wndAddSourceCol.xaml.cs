/*
 * Dialog that adds report data source columns for project variables chosen in a tree, or edits one
 * existing column and its link. The items constructor serves adding. The variable constructor
 * serves editing and needs setEditParams before the window loads, because loadData and doEdit use
 * editSource and editLink. Window_Loaded localizes the captions, positions the window, fills and
 * defaults the combos, and lays out the panels through UpdateBySource, which later runs again on
 * each source change. The button then runs doAdd or doEdit. These create columns through
 * @global.AddSourceColumn or rewrite the link and column, then close the window.
 */
using Stimulsoft.Report.Dictionary;
using ssclib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ft = ssclib.common_const.mbButtonsType;
using it = ssclib.common_const.mbIconType;
using pn = ssclib.common_const;
namespace Reports
{
    /// <summary>
    /// Interaction logic for wndAddSourceCol.xaml
    /// </summary>
    public partial class wndAddSourceCol : Window
    {
        /// <summary>
        /// Selected tree items, which may mix folders and variables; null when built from a single
        /// variable.
        /// </summary>
        private treeViewItem[] items;
        private sourceColMode mode;
        /// <summary>
        /// Link and source being edited, set through setEditParams.
        /// </summary>
        private link editLink;
        private source editSource;
        /// <summary>
        /// Variable used when items is null; btnLinkTo_Click can replace it.
        /// </summary>
        private variable editVar;
        /// <summary>
        /// Set by setCoord; RefreshCoord centres the window on setLeft and setTop and keeps it
        /// inside minLeft, minTop and height h.
        /// </summary>
        private bool needSetCoord;
        private int setLeft;
        private int setTop;
        private double minLeft;
        private double minTop;
        private double h;

        public enum sourceColMode { semAdd, semEdit }

        /// <summary>
        /// ComboBox entry for cmbSource. ToString returns Text, so the combo shows the source name
        /// and cmbSource.Text equals it. The placeholder entry carries a null RepSource.
        /// </summary>
        private class comboSourceData
        {
            public string Text;
            public StiDataSource RepSource;

            public comboSourceData(string AText, StiDataSource ARepSource)
            {
                Text = AText;
                RepSource = ARepSource;
            }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// The array reference is stored, so isAddGroup, isAddList and doAdd see the caller's
        /// array.
        /// </summary>
        public wndAddSourceCol(ref treeViewItem[] items, sourceColMode mode)
        {
            InitializeComponent();
            this.items = items;
            this.mode = mode;
        }

        public wndAddSourceCol(variable vr, sourceColMode colMode)
        {
            InitializeComponent();
            items = null;
            mode = colMode;
            editVar = vr;
        }


        /// <summary>
        /// Must be called before the window loads, since RefreshCoord runs only in Window_Loaded.
        /// Switching to manual placement stops CenterOwner from overriding the position.
        /// Coordinates are rounded, so 100.6 becomes 101.
        /// </summary>
        public void setCoord(double left, double top, double minLeft, double minTop, double h)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            needSetCoord = true;
            this.minLeft = minLeft;
            this.minTop = minTop;
            this.h = h;
            setLeft = (int)Math.Round(left);
            setTop = (int)Math.Round(top);
        }

        /// <summary>
        /// Runs after layout, because it needs ActualWidth and ActualHeight. Example: setTop 580,
        /// ActualHeight 200, minTop 0 and h 600 give top 480, whose bottom edge 680 passes 600, so
        /// top becomes 400. The bottom check runs last and wins over the minTop clamp.
        /// </summary>
        private void RefreshCoord()
        {
            if (!needSetCoord)
            {
                return;
            }
            double left = setLeft - ActualWidth / 2;
            double top = setTop - ActualHeight / 2;
            if (left < minLeft)
            {
                left = minLeft;
            }
            if (top < minTop)
            {
                top = minTop;
            }
            if (top + ActualHeight > minTop + h)
            {
                top = minTop + h - ActualHeight;
            }
            Left = left;
            Top = top;
        }

        public void setEditParams(ref ssclib.source src, ref ssclib.link lnk)
        {
            editLink = lnk;
            editSource = src;
        }

        /// <summary>
        /// Order matters here. RefreshLanguage fills cmbArgument and cmbColType before they default
        /// to index 0, and cmbProcType is filled before loadData selects a processing type in it.
        /// Sources are listed only in add mode, because loadData replaces the list when editing.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshLanguage();
            RefreshCoord();
            @global.fillProcTypeComboBox(ref cmbProcType);
            if (cmbArgument.SelectedIndex < 0)
            {
                cmbArgument.SelectedIndex = 0;
            }
            if (cmbColType.SelectedIndex < 0)
            {
                cmbColType.SelectedIndex = 0;
            }
            // Names are typed only for a single variable. Folder groups and multi-item lists take
            // column names from the tree items.
            tbName.IsEnabled = !isAddGroup();
            if (tbName.IsEnabled && isAddList())
            {
                tbName.IsEnabled = false;
            }
            if (mode == sourceColMode.semAdd)
            {
                RefreshSources();
            }
            RefreshProcessing();
            loadData();
            // Index 0 is the "not selected" placeholder, so the first real source is chosen when
            // the remembered source was not found.
            if (cmbSource.SelectedIndex == 0 && cmbSource.Items.Count > 1)
            {
                cmbSource.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Item order is significant. cmbArgument indexes 0, 1 and 2 (value, timestamp, quality)
        /// are stored as the link's Argument byte, and doEdit maps them to column types. cmbColType
        /// index 1 means dynamic.
        /// </summary>
        private void RefreshLanguage()
        {
            cmbColType.Items.Clear();
            cmbColType.Items.Add(common_var.Lang.StrLower(pn.phNormal));
            cmbColType.Items.Add(common_var.Lang.StrLower(pn.phDynamic));

            cmbArgument.Items.Clear();
            cmbArgument.Items.Add(common_var.Lang.StrLower(pn.phValue));
            cmbArgument.Items.Add(common_var.Lang.StrLower(pn.phTimestamp));
            cmbArgument.Items.Add(common_var.Lang.StrLower(pn.phQuality));
            if (mode == sourceColMode.semAdd)
            {
                Title = common_var.Lang.Str(pn.phAddColumnToSource);
                // More than one selected item switches the title to the multiple-items wording.
                if (items != null && items.Length > 1)
                {
                    Title = common_var.Lang.Str(pn.phAddMultipleToSource);
                }
                btnAdd.Content = common_var.Lang.StrUpper(pn.phAdd);
                lblName.Content = common_var.Lang.Str(pn.phName) + ":";
            }
            else
            {
                Title = common_var.Lang.Str(pn.phEditSourceColumn);
                btnAdd.Content = common_var.Lang.StrUpper(pn.phApply);
                lblName.Content = common_var.Lang.Str(pn.phColumnName) + ":";
            }
            lblLinkTo.Content = common_var.Lang.Str(pn.phAssociatedShe) + ":";
            tbLinkTo.Text = common_var.Lang.Str(pn.phNotLinkedYet);
            lblSource.Content = common_var.Lang.Str(pn.phSource) + ":";
            lblColType.Content = common_var.Lang.Str(pn.phColumnType) + ":";
            lblArgument.Content = common_var.Lang.Str(pn.phGet) + ":";
            lblDiv.Content = common_var.Lang.Str(pn.phDivisor) + ":";
            lblProcType.Content = common_var.Lang.Str(pn.phProcessingType) + ":";
            lblSourceHint.ToolTip = common_var.Lang.Str(pn.phSelectDataSourceHint);
            lblColTypeHint.ToolTip = common_var.Lang.Str(pn.phLinkTypeSourceHint);
            lblArgumentHint.ToolTip = common_var.Lang.Str(pn.phGetValueHint);
            lblDivHint.ToolTip = common_var.Lang.Str(pn.phDivisorHint);
            lblProcTypeHint.ToolTip = common_var.Lang.Str(pn.phClickToSeeHint);
        }

        /// <summary>
        /// Hides only the argument combo, label and hint, not dpArgument. doEdit checks
        /// cmbArgument.Visibility to pick the column type. For the listed processing types the
        /// argument is forced to index 0, the value.
        /// </summary>
        private void RefreshProcessing()
        {
            if (cmbProcType.SelectedItem == null)
            {
                return;
            }
            @global.comboProcData cd = cmbProcType.SelectedItem as @global.comboProcData;
            if (cd != null)
            {
                switch (cd.ProcessingType)
                {
                    case pn.ST_NOW:
                    case pn.ST_AVERAGE:
                    case pn.ST_INTEGRAL:
                    case pn.ST_INTERPOLATION:
                    case pn.ST_TIME_ON:
                    case pn.ST_TIME_OFF:
                    case pn.ST_COUNT_ON:
                    case pn.ST_COUNT_OFF:
                    case pn.ST_DIFFERENCE_EXACT:
                    case pn.ST_DIFFERENCE:
                        cmbArgument.SelectedIndex = 0;
                        cmbArgument.Visibility = Visibility.Collapsed;
                        lblArgument.Visibility = Visibility.Collapsed;
                        lblArgumentHint.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        cmbArgument.Visibility = Visibility.Visible;
                        lblArgument.Visibility = Visibility.Visible;
                        lblArgumentHint.Visibility = Visibility.Visible;
                        break;
                }
            }
        }

        private void RefreshSources()
        {
            cmbSource.Items.Clear();
            comboSourceData cd = new comboSourceData(common_var.Lang.StrLower(pn.phNotSelectedHe), null);
            cmbSource.Items.Add(cd);
            int defaultIndex = 0;
            for (int i = 0; i < @global.currentReport.Report.DataSources.Count; i++)
            {
                StiDataSource ds = @global.currentReport.Report.DataSources[i];
                source s = @global.currentReport.FindSourceByName(ds.Name);
                if (s != null && s.Periodic != pn.ST_MESSAGES)
                {
                    cd = new comboSourceData(ds.Name, ds);
                    cmbSource.Items.Add(cd);
                    if (ds.Name == @global.lastSourceName)
                    {
                        defaultIndex = cmbSource.Items.Count - 1;
                    }
                }
            }
            cmbSource.SelectedIndex = defaultIndex;
        }

        /// <summary>
        /// Converts a stored processing type into its position in cmbProcType, assuming the combo
        /// lists types in the order 2, 3, 5, 6, 4, 7, 8, 1, 11, 12, 9, 10, 13, 14. For example,
        /// type 7 gives index 5. Unknown values fall back to index 0.
        /// </summary>
        private int getProcTypeIndex(byte ProcType)
        {
            switch (ProcType)
            {
                case pn.ST_LAST: return 0;
                case pn.ST_FIRST: return 1;
                case pn.ST_MIN: return 2;
                case pn.ST_MAX: return 3;
                case pn.ST_AVERAGE: return 4;
                case pn.ST_INTEGRAL: return 5;
                case pn.ST_INTERPOLATION: return 6;
                case pn.ST_NOW: return 7;
                case pn.ST_COUNT_ON: return 8;
                case pn.ST_COUNT_OFF: return 9;
                case pn.ST_TIME_ON: return 10;
                case pn.ST_TIME_OFF: return 11;
                case pn.ST_DIFFERENCE_EXACT: return 12;
                case pn.ST_DIFFERENCE: return 13;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns editVar when built from a variable, or the tag of the only item when it is a
        /// variable. It returns null for several items or for a folder, which doAdd's single-column
        /// branch and doEdit treat as nothing to do.
        /// </summary>
        private variable getVar()
        {
            if (items == null)
            {
                return editVar;
            }
            if (items.Length == 1)
            {
                variable v = items[0].tag as variable;
                if (v != null)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// In edit mode, the source list is replaced by the edited source alone and locked. The
        /// controls are filled from the link. UpdateBySource runs last so the divisor panel
        /// reflects the processing type just selected.
        /// </summary>
        private void loadData()
        {
            variable v = getVar();
            if (mode == sourceColMode.semEdit)
            {
                cmbSource.Items.Clear();
                comboSourceData cd = new comboSourceData(editSource.SourceName, editSource.GetStiDataSource());
                cmbSource.Items.Add(cd);
                cmbSource.SelectedIndex = 0;
                cmbSource.IsEnabled = false;
                tbName.Text = editLink.ReportVarName;
                tbLinkTo.IsEnabled = false;
                btnLinkTo.Visibility = Visibility.Visible;
                cmbProcType.SelectedIndex = getProcTypeIndex(editLink.ProcessingType);
                cmbArgument.SelectedIndex = editLink.Argument;
                numDiv.Text = editLink.Period.ToString();
                cmbColType.SelectedIndex = editLink.IsDynamic ? 1 : 0;
                if (v != null)
                {
                    tbLinkTo.Text = v.Name;
                }
                UpdateBySource(ref editSource);
            }
            else
            {
                if (v != null)
                {
                    tbName.Text = v.Name;
                }
            }
        }
        /// <summary>
        /// Resets to the default layout first: argument visible, divisor and processing type
        /// hidden. A null source, such as the placeholder, keeps that layout.
        /// </summary>
        private void UpdateBySource(ref source ASource)
        {
            dpArgument.Visibility = Visibility.Visible;
            dpDiv.Visibility = Visibility.Collapsed;
            dpProcType.Visibility = Visibility.Collapsed;
            if (ASource == null)
            {
                return;
            }
            // For Periodic 1 sources, the argument panel moves to the right column and the
            // processing type appears. The divisor appears only for processing type 7.
            if (ASource.Periodic == pn.ST_PERIODIC)
            {
                // The Contains checks keep a panel from being added twice. Adding an element that
                // already has a parent panel would throw.
                if (stLeftColumn.Children.Contains(dpArgument))
                {
                    stLeftColumn.Children.Remove(dpArgument);
                    stRightColumn.Children.Add(dpArgument);
                }
                dpProcType.Visibility = Visibility.Visible;
                if (cmbProcType.SelectedItem != null)
                {
                    @global.comboProcData cd = cmbProcType.SelectedItem as @global.comboProcData;
                    if (cd != null && cd.ProcessingType == pn.ST_INTEGRAL)
                    {
                        dpDiv.Visibility = Visibility.Visible;
                    }
                }
                
            }
            else
            {
                if (stRightColumn.Children.Contains(dpArgument))
                {
                    stRightColumn.Children.Remove(dpArgument);
                    stLeftColumn.Children.Add(dpArgument);
                }
            }
        }

        private void cmbSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            source s = null;
            // Index 0 is the placeholder, so s stays null and the layout resets.
            if (cmbSource.SelectedIndex > 0)
            {
                StiDataSource ds = ((comboSourceData)cmbSource.SelectedItem).RepSource;
                if (ds != null)
                {
                    s = @global.currentReport.FindSourceByName(ds.Name);
                }
            }
            UpdateBySource(ref s);
        }

        private void cmbProcType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbProcType.Visibility == Visibility.Collapsed) return;
            if (cmbProcType.SelectedItem == null) return;
            @global.comboProcData cd = cmbProcType.SelectedItem as @global.comboProcData;
            if (cd != null)
            {
                // The divisor is shown only for processing type 7. RefreshProcessing then updates
                // the argument controls for the new type.
                Visibility descVisibility = Visibility.Collapsed;
                if (cd.ProcessingType == pn.ST_INTEGRAL)
                {
                    descVisibility = Visibility.Visible;
                }
                dpDiv.Visibility = descVisibility;
                RefreshProcessing();
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (mode == sourceColMode.semEdit)
            {
                doEdit();
            }
            else
            {
                doAdd();
            }
        }

        /// <summary>
        /// True if any selected item is a folder, whatever else is selected.
        /// </summary>
        private bool isAddGroup()
        {
            bool result = false;
            if (items != null)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i].itemType == treeViewItemType.tvitFolder)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// True only for more than one item and no folders. For example, [variable, variable] is a
        /// list, [folder, variable] is a group, and a single variable is neither.
        /// </summary>
        private bool isAddList()
        {
            bool result = false;
            if (!isAddGroup())
            {
                if (items != null)
                {
                    result = items.Length > 1;
                }
            }
            return result;
        }
        private void doAdd()
        {
            if (items == null)
            {
                return;
            }
            if (items.Length == 0)
            {
                return;
            }
            bool group = isAddGroup();
            bool list = isAddList();
            // A typed name is required only in the single-variable case.
            if (tbName.Text.Trim() == "" && !group && !list)
            {
                new wndMessageBox(common_var.Lang.Str(pn.phPleaseEnterName) + ".",
                    common_var.Lang.Str(pn.phNeedEnterVarName), it.mbiWarning, ft.mbbOK) { Owner = this }.ShowDialog();
                tbName.Focus();
                return;
            }
            if (cmbSource.SelectedIndex < 1)
            {
                new wndMessageBox(
                    common_var.Lang.Str(pn.phPleaseSelectSource),
                    common_var.Lang.Str(pn.phNeedSelectDataSource), it.mbiWarning, ft.mbbOK) { Owner = this }.ShowDialog();
                cmbSource.Focus();
                return;
            }
            // All values are read once before the loops. The processing type is read even when its
            // panel is hidden.
            int Div = getDiv();
            StiDataSource StiSource = ((comboSourceData)cmbSource.SelectedItem).RepSource;
            source Source = @global.currentReport.FindSourceByName(StiSource.Name);
            // cmbSource.Text is the entry's ToString, the source name, which RefreshSources uses
            // to preselect next time.
            @global.lastSourceName = cmbSource.Text;
            bool IsDynamic = cmbColType.SelectedIndex == 1;
            byte ProcType = ((@global.comboProcData)cmbProcType.SelectedItem).ProcessingType;
            Source.SynchronizeTables();
            // Only the direct children of each folder are added, and non-folder items in the
            // selection are ignored. Columns are named after the tree items. A name that already
            // exists gives a null lookup and is skipped without a message.
            if (group)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    treeViewItem ti = items[i];
                    if (ti.itemType == treeViewItemType.tvitFolder)
                    {
                        for (int j = 0; j < ti.items.Count; j++)
                        {
                            treeViewItem tij = ti.items[j];
                            variable v = tij.tag as variable;
                            if (v != null)
                            {
                                StiDataColumn c = StiSource.Columns[tij.name];
                                if (c == null)
                                {
                                    @global.AddSourceColumn(ref Source, v, tij.name, ProcType, Div,
                                        (byte)cmbArgument.SelectedIndex, IsDynamic);
                                }
                            }
                        }
                    }
                }
                Close();
            }
            else if (list)
            {
                // Each non-folder item whose tag is a variable gets a column named after the item.
                // Existing names are skipped.
                for (int i = 0; i < items.Length; i++)
                {
                    treeViewItem ti = items[i];
                    if (ti.itemType != treeViewItemType.tvitFolder)
                    {
                        variable v = ti.tag as variable;
                        if (v != null)
                        {
                            StiDataColumn c = StiSource.Columns[ti.name];
                            if (c == null)
                            {
                                @global.AddSourceColumn(ref Source, v, ti.name, ProcType, Div,
                                    (byte)cmbArgument.SelectedIndex, IsDynamic);
                            }
                        }
                    }
                }
                Close();
            }
            else
            {
                // Unlike the batch branches, a duplicate name is reported and the dialog stays
                // open. It closes only when AddSourceColumn returns a column; a null variable
                // leaves it open with no message.
                variable v = getVar();
                if (v != null)
                {
                    StiDataColumn c = StiSource.Columns[tbName.Text.Trim()];
                    if (c != null)
                    {
                        new wndMessageBox(
                            common_var.Lang.Str(pn.phAlreadyExists),
                            common_var.Lang.Str(pn.phSource) + " \"" +
                                StiSource.Name + "\" " +
                                common_var.Lang.Str(pn.phAlreadyContainsColumn), it.mbiWarning, ft.mbbOK) { Owner = this }.ShowDialog();
                        tbName.Focus();
                        return;
                    }
                    c = @global.AddSourceColumn(ref Source, v, tbName.Text.Trim(),
                        ProcType, Div, (byte)cmbArgument.SelectedIndex, IsDynamic);
                    if (c != null)
                    {
                        Close();
                    }
                }
            }
        }
        /// <summary>
        /// Each check shows a warning and keeps the dialog open. The column is renamed before the
        /// link changes, so a rename failure leaves the link untouched.
        /// </summary>
        private void doEdit()
        {
            if (tbName.Text.Trim() == "")
            {
                new wndMessageBox(
                    common_var.Lang.Str(pn.phPleaseEnterName) + ".",
                    common_var.Lang.Str(pn.phNeedEnterColumnName), it.mbiWarning, ft.mbbOK) { Owner = this }.ShowDialog();
                tbName.Focus();
                return;
            }
            variable v = getVar();
            if (v == null)
            {
                new wndMessageBox(
                    common_var.Lang.Str(pn.phSelectVariable),
                    common_var.Lang.Str(pn.phNeedToSelectVariable), it.mbiWarning, ft.mbbOK) { Owner = this }.ShowDialog();
                return;
            }
            StiDataSource StiSource = editSource.GetStiDataSource();
            if (StiSource == null)
            {
                new wndMessageBox(
                    common_var.Lang.Str(pn.phSourceNotFound) + ".",
                    common_var.Lang.Str(pn.phSource) + " \"" + editSource.SourceName + "\" " + common_var.Lang.Str(pn.phNotExistInReport), it.mbiWarning, ft.mbbOK) { Owner = this }.ShowDialog();
                tbName.Focus();
                return;
            }
            StiDataColumn StiArgColumn = StiSource.Columns[editLink.ReportVarName];
            if (StiArgColumn == null)
            {
                new wndMessageBox(
                    common_var.Lang.Str(pn.phNotFoundShe),
                    common_var.Lang.Str(pn.phEditableColumnNotFound) + "!", it.mbiWarning, ft.mbbOK) { Owner = this }.ShowDialog();
                tbName.Focus();
                return;
            }
            else
            {
                try
                {
                    // Name, NameInSource and Alias are kept equal to the trimmed name.
                    StiArgColumn.Name = tbName.Text.Trim();
                    StiArgColumn.NameInSource = tbName.Text.Trim();
                    StiArgColumn.Alias = tbName.Text.Trim();
                }
                catch (Exception ex)
                {
                    new wndMessageBox(
                        common_var.Lang.Str(pn.phFailed) + "!",
                        common_var.Lang.Str(pn.phFailedRenameEditableColumn) + ". " +
                            ex.Message, it.mbiWarning, ft.mbbOK) { Owner = this }.ShowDialog();
                    tbName.Focus();
                    return;
                }
            }

            int Div = getDiv();
            editSource.SourceTable.Columns[editLink.ReportVarName].ColumnName = tbName.Text.Trim();
            editLink.ReportVarName = tbName.Text.Trim();
            editLink.ProcessingType = ((@global.comboProcData)cmbProcType.SelectedItem).ProcessingType;
            editLink.Argument = (byte)cmbArgument.SelectedIndex;
            editLink.Period = Div;
            editLink.ProjectVar = v;
            editLink.IsDynamic = cmbColType.SelectedIndex == 1;
            // The column type defaults to double. A visible argument turns timestamp into DateTime
            // and quality into byte. For Periodic 1 sources, processing types 9 and 10 force
            // TimeSpan and 11 and 12 force int, overriding the argument. Example: type 11 with the
            // argument hidden gives int.
            Type t = typeof(double);
            if (cmbArgument.Visibility == Visibility.Visible)
            {
                switch (cmbArgument.SelectedIndex)
                {
                    case pn.ART_TIMESTAMP: t = typeof(DateTime); break;
                    case pn.ART_QUALITY: t = typeof(byte); break;
                }
            }
            if (editSource.Periodic == pn.ST_PERIODIC)
            {
                switch (editLink.ProcessingType)
                {
                    case pn.ST_TIME_ON:
                    case pn.ST_TIME_OFF:
                        t = typeof(TimeSpan);
                        break;
                    case pn.ST_COUNT_ON:
                    case pn.ST_COUNT_OFF:
                        t = typeof(int);
                        break;
                }
            }
            editLink.ChangeRepColType(t);
            if (v != null)
            {
                editLink.ProjectVarID = v.ID;
            }
            // Refreshes the designer's dictionary so the renamed and retyped column shows up.
            @global.currentDesigner.InvokeRefreshDictionary();
            Close();
        }

        private void lblProcTypeHint_Click(object sender, RoutedEventArgs e)
        {
            wndPeriodicHint wph = new wndPeriodicHint();
            wph.Owner = this;
            wph.ShowDialog();
        }
        private void btnLinkTo_Click(object sender, RoutedEventArgs e)
        {
            wndSelectVar wsv = new wndSelectVar();
            wsv.Owner = this;
            wsv.ShowDialog();
            // editVar and the text change only when the selection window returns a variable, so a
            // cancelled selection keeps the current one.
            if (wsv.selectedVar != null)
            {
                editVar = wsv.selectedVar;
                tbLinkTo.Text = editVar.Name;
            }
        }

        /// <summary>
        /// TryParse sets res to 0 on failure, and the clamp then makes it 1. For example, an empty
        /// box or "0" gives divisor 1.
        /// </summary>
        private int getDiv()
        {
            int res = 1;
            if (numDiv.Visibility == Visibility.Visible)
            {
                int.TryParse(numDiv.Text, out res);
            }
            if (res < 1)
            {
                res = 1;
            }
            if (res > int.MaxValue)
            {
                res = int.MaxValue;
            }
            return res;
        }

        private void numDiv_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // checkInputInt receives the typed text, the current text and the range 0 to
            // int.MaxValue. A true result marks the input handled, so the text is not inserted.
            e.Handled = Reports.global.checkInputInt(e.Text, ((TextBox)e.Source).Text, 0, int.MaxValue);
        }
    }


}
