/*
 * Provides the dialog that either creates a new data source in the current Stimulsoft report or
 * edits an existing one, as chosen by the mode given to the constructor. The constructor fills
 * localized labels and combo items. In edit mode setSource has to run before the window loads,
 * because Window_Loaded then copies editSource's fields into the controls. RefreshAll shows or
 * hides panels by the selected source type: index 0 is periodic, 1 is by change and 2 is messages.
 * Apply runs a chain of check methods that stops at the first warning. It then creates any missing
 * start, end and interval variables, and either registers a new source with a fresh DataSet or
 * updates the edited one, before refreshing the designer dictionary and closing.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Stimulsoft.Report.Dictionary;
using ssclib;
using common_const = ssclib.common_const;
using common_var = ssclib.common_var;

namespace Reports
{
	public partial class wndEditSource : Window
	{
		/// <summary>
		/// semAdd makes Apply create a new source; semEdit makes it update the source given to
		/// setSource.
		/// </summary>
		public enum sourceEditMode
		{
			semAdd,
			semEdit
		}

		/// <summary>
		/// Wraps a report variable so a ComboBox lists it by name; the begin, end and interval
		/// selection handlers copy this ToString text into the matching text box.
		/// </summary>
		private class comboVarData
		{
			public StiVariable RepVar;

			public comboVarData(StiVariable AVar)
			{
                this.RepVar = AVar;
			}

			public override string ToString()
			{
				if (this.RepVar != null)
				{
					return RepVar.Name;
				}
				// A wrapper without a variable shows as an empty entry.
				return "";
			}
		}
		/// <summary>
		/// Fixed at construction; it picks the title and button text, whether the active-columns
		/// panel can appear, and whether Apply adds or edits.
		/// </summary>
		private wndEditSource.sourceEditMode mode;
		/// <summary>
		/// Source being edited, set by setSource; doEditSource writes its fields directly and
		/// wndSelectActive receives it by reference.
		/// </summary>
		private source editSource;
		/// <summary>
		/// Project variable used for filtering, from setSource or wndSelectVar; when null, the
		/// saved FilterVarID is -1.
		/// </summary>
		private variable filterVar;
		/// <summary>
		/// long.MinValue means no message group is chosen, and checkMsgGroup rejects a messages
		/// source in that state.
		/// </summary>
		private long msgGroupId;
		private string msgGroupName;

		public wndEditSource(sourceEditMode mode)
		{
			// RefreshLanguage runs after InitializeComponent because it writes into the named
			// controls that InitializeComponent creates.
			this.InitializeComponent();
			this.mode = mode;
			this.msgGroupId = long.MinValue;
			this.msgGroupName = "";
			this.RefreshLanguage();
		}

		/// <summary>
		/// Keeps the caller's source object itself, so the later edits in doEditSource change that
		/// same object.
		/// </summary>
		public void setSource(ref source src)
		{
			this.editSource = src;
			// The group name is looked up from the stored ID and shown at once in the group text
			// box.
			this.msgGroupName = global.FindMsgGroupById(this, src.MsgGroupID);
			this.msgGroupId = src.MsgGroupID;
			this.tbdpMsgGroup.Text = this.msgGroupName;
			// An empty name means the stored group was not found, so the ID falls back to the
			// sentinel and the user must pick a group again before a messages source can be
			// applied.
			if (this.msgGroupName == "")
			{
				this.msgGroupId = long.MinValue;
			}
			this.filterVar = ssclib.common_var.FindProjectVariableByID(src.FilterVarID);
		}

		/// <summary>
		/// Fills the variable pickers first so that picker buttons can be enabled by item count,
		/// then puts in defaults and, in edit mode, the stored values of the source.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Start and end pickers list only DateTime variables and the interval picker lists
			// only long variables; each call clears the list first.
			this.GetVariablesByType(ref this.cmbBegin, typeof(DateTime));
			this.GetVariablesByType(ref this.cmbEnd, typeof(DateTime));
			this.GetVariablesByType(ref this.cmbInterval, typeof(long));
			// Index 0 is the default for any combo still without a selection, so later code never
			// reads -1 from these combos.
			if (this.cmbLayer.SelectedIndex < 0)
			{
				this.cmbLayer.SelectedIndex = 0;
			}
			if (this.cmbType.SelectedIndex < 0)
			{
				this.cmbType.SelectedIndex = 0;
			}
			if (this.cmbFilterType.SelectedIndex < 0)
			{
				this.cmbFilterType.SelectedIndex = 0;
			}
			if (this.cmbHideEmpty.SelectedIndex < 0)
			{
				this.cmbHideEmpty.SelectedIndex = 0;
			}
			if (this.cmbMsgFilter.SelectedIndex < 0)
			{
				this.cmbMsgFilter.SelectedIndex = 0;
			}
			this.tbFilterVar.Text = "";
			if (this.filterVar != null)
			{
				this.tbFilterVar.Text = this.filterVar.Name;
			}
			// Stored source fields are combo indices, so they map straight onto SelectedIndex in
			// the item order set by RefreshLanguage.
			if (this.mode == wndEditSource.sourceEditMode.semEdit)
			{
				base.Title = ssclib.common_var.Lang.Str(ssclib.common_const.phEditDataSource);
				this.btnApply.Content = ssclib.common_var.Lang.StrUpper(ssclib.common_const.phApply);
				// Setting the name can let tbName_TextChanged write derived variable names; the
				// stored begin, end and interval names set below replace them, so this order
				// matters.
				this.tbName.Text = this.editSource.SourceName;
				this.cmbLayer.SelectedIndex = this.editSource.Layer;
				this.cmbFilterType.SelectedIndex = this.editSource.Filter;
				// Maps the stored type onto the combo order: on-change to 1, periodic to 0,
				// messages to 2; any other value leaves the default index 0.
				switch (this.editSource.Periodic)
				{
				case common_const.ST_ON_CHANGE:
					this.cmbType.SelectedIndex = 1;
					break;
				case common_const.ST_PERIODIC:
					this.cmbType.SelectedIndex = 0;
					break;
				case common_const.ST_MESSAGES:
					this.cmbType.SelectedIndex = 2;
					break;
				}
				this.tbBegin.Text = this.editSource.BeginName;
				this.tbEnd.Text = this.editSource.EndName;
				this.cmbHideEmpty.SelectedIndex = this.editSource.EmptyRows;
				this.cmbMsgFilter.SelectedIndex = this.editSource.MsgType;
				// A periodic source shows its interval variable name, while the other types show
				// the combine value instead.
				if (this.editSource.Periodic == common_const.ST_PERIODIC)
				{
					this.tbInterval.Text = this.editSource.IntervalName;
				}
				else
				{
					this.numCombine.Text = this.editSource.Combine.ToString();
				}
			}
			else
			{
				// A new source is numbered after the existing ones; with 3 data sources the
				// default name is the localized source word followed by 4.
				int sourceNumber = global.currentReport.Report.DataSources.Count + 1;
				this.tbName.Text = ssclib.common_var.Lang.Str(ssclib.common_const.phSource) + sourceNumber;
				// Sets the same derived names that tbName_TextChanged would produce, so they are
				// present even if that handler did nothing while loading.
				this.tbBegin.Text = this.tbName.Text + "_" + ssclib.common_var.Lang.Str(ssclib.common_const.phStart);
				this.tbEnd.Text = this.tbName.Text + "_" + ssclib.common_var.Lang.Str(ssclib.common_const.phEnd);
				this.tbInterval.Text = this.tbName.Text + "_" + ssclib.common_var.Lang.Str(ssclib.common_const.phInterval);
				// A picker button stays disabled when the report has no variable of the needed
				// type.
				this.btnBegin.IsEnabled = (this.cmbBegin.Items.Count != 0);
				this.btnEnd.IsEnabled = (this.cmbEnd.Items.Count != 0);
				this.btnInterval.IsEnabled = (this.cmbInterval.Items.Count != 0);
				// In add mode RefreshAll runs here, once the window is loaded and the combos hold
				// their defaults.
				this.RefreshAll();
				this.tbName.Focus();
			}
		}

		/// <summary>
		/// Sets the localized texts; the order in which combo items are added sets the index values
		/// that are saved in sources, so reordering them changes what stored values mean.
		/// </summary>
		private void RefreshLanguage()
		{
			base.Title = ssclib.common_var.Lang.Str(ssclib.common_const.phNewDataSource);
			this.lblName.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phSourceName) + ":";
			this.btnActive.Content = ssclib.common_var.Lang.StrLower(ssclib.common_const.phSelectActive);
			this.lblType.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phSourceType) + ":";
			this.tbName.Text = ssclib.common_var.Lang.Str(ssclib.common_const.phData);
			this.cmbType.Items.Clear();
			// The order periodic, by change, messages matches getSourceType and the switch in
			// Window_Loaded.
			this.cmbType.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phPeriodic));
			this.cmbType.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phByChange));
			this.cmbType.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phMessages));
			this.lblLayer.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phLayer) + ":";
			this.cmbLayer.Items.Clear();
			// Layer indices 0 to 3 are main, minute, hourly and daily; the index is saved as
			// Layer.
			this.cmbLayer.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phMain));
			this.cmbLayer.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phMinute));
			this.cmbLayer.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phHourly));
			this.cmbLayer.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phDaily));
			this.lblBegin.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phStartVariable) + ":";
			this.lblEnd.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phEndVariable) + ":";
			this.lblInterval.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phIntervalVariable) + ":";
			this.tbBegin.Text = ssclib.common_var.Lang.Str(ssclib.common_const.phData) + ssclib.common_var.Lang.Str(ssclib.common_const.phStart);
			this.tbEnd.Text = ssclib.common_var.Lang.Str(ssclib.common_const.phData) + ssclib.common_var.Lang.Str(ssclib.common_const.phEnd);
			this.tbInterval.Text = ssclib.common_var.Lang.Str(ssclib.common_const.phData) + ssclib.common_var.Lang.Str(ssclib.common_const.phInterval);
			this.lblCombine.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phCombine) + ":";
			this.lblHideEmpty.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phEmptyRows) + ":";
			this.cmbHideEmpty.Items.Clear();
			// The index is saved as EmptyRows: 0 hides rows around the edges, 1 shows all, 2 hides
			// all.
			this.cmbHideEmpty.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phHideAroundEdges));
			this.cmbHideEmpty.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phShowAll));
			this.cmbHideEmpty.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phHideAll));
			this.lblFilterTitle.Content = ssclib.common_var.Lang.StrUpper(ssclib.common_const.phFilters);
			this.lblFilterType.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phFilterType) + ":";
			this.lblFilterVar.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phVariable) + ":";
			this.cmbFilterType.Items.Clear();
			// Index 0 means no filter, which RefreshAll uses to hide the filter variable row; 1
			// filters by variable.
			this.cmbFilterType.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phNoFilter));
			this.cmbFilterType.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phByVariable));
			this.cmbMsgFilter.Items.Clear();
			// The index is saved as MsgType: 0 all messages, 1 alarms only, 2 warnings only.
			this.cmbMsgFilter.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phAllMessages));
			this.cmbMsgFilter.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phAlarmsOnly));
			this.cmbMsgFilter.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phWarningsOnly));
			this.lblMsgFilter.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phMsgType) + ":";
			this.lbldpMsgGroup.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phMsgGroup) + ":";
			// The button reads "create" by default; Window_Loaded changes it to "apply" in edit
			// mode.
			this.btnApply.Content = ssclib.common_var.Lang.StrUpper(ssclib.common_const.phCreate);
			this.lblActive.ToolTip = ssclib.common_var.Lang.Str(ssclib.common_const.phActiveColumnsHint);
			this.lblTypeHint.ToolTip = ssclib.common_var.Lang.Str(ssclib.common_const.phSourceTypeHint);
			this.lblLayerHint.ToolTip = ssclib.common_var.Lang.Str(ssclib.common_const.phLayersHint);
			this.lblBeginHint.ToolTip = ssclib.common_var.Lang.Str(ssclib.common_const.phStartEndVarHint);
			this.lblEndHint.ToolTip = ssclib.common_var.Lang.Str(ssclib.common_const.phStartEndVarHint);
			this.lblIntervalHint.ToolTip = ssclib.common_var.Lang.Str(ssclib.common_const.phPeriodicHint);
			this.lblCombineHint.ToolTip = ssclib.common_var.Lang.Str(ssclib.common_const.phCombineRowsHint);
			this.lblMsgFilterHint.ToolTip = ssclib.common_var.Lang.Str(ssclib.common_const.phMsgTypeHint);
			this.lbldpMsgGroupHint.ToolTip = ssclib.common_var.Lang.Str(ssclib.common_const.phMsgGroupHint);
			this.lblHideEmptyHint.ToolTip = ssclib.common_var.Lang.Str(ssclib.common_const.phRowsWithoutDataHint);
			this.lblFilterTypeHint.ToolTip = ssclib.common_var.Lang.Str(ssclib.common_const.phFilterHint);
			this.lblFilterVarHint.ToolTip = ssclib.common_var.Lang.Str(ssclib.common_const.phVariableFilterHint);
		}

		/// <summary>
		/// Shows only the panels that apply to the selected source type, and is called again on
		/// every type or filter-type change.
		/// </summary>
		private void RefreshAll()
		{
			// Calls made before the window is loaded and initialized do nothing; Window_Loaded
			// calls this once the controls are filled.
			if (!base.IsLoaded)
			{
				return;
			}
			if (!base.IsInitialized)
			{
				return;
			}
			switch (this.cmbType.SelectedIndex)
			{
			// Periodic sources show layer, interval, filters and empty-row settings, and show the
			// filter variable row only when the filter type is not 0.
			case 0:
				this.dpLayer.Visibility = Visibility.Visible;
				this.dpInterval.Visibility = Visibility.Visible;
				this.spFilters.Visibility = Visibility.Visible;
				this.dpFilterType.Visibility = Visibility.Visible;
				this.dpHideEmpty.Visibility = Visibility.Visible;
				this.dpCombine.Visibility = Visibility.Collapsed;
				this.spActive.Visibility = Visibility.Collapsed;
				if (this.cmbFilterType.SelectedIndex == 0)
				{
					this.dpFilterVar.Visibility = Visibility.Collapsed;
				}
				else
				{
					this.dpFilterVar.Visibility = Visibility.Visible;
				}
				this.dpMsgFilter.Visibility = Visibility.Collapsed;
				this.dpMsgGroup.Visibility = Visibility.Collapsed;
				break;
			// By-change sources show layer and combine; the active-columns button appears only in
			// edit mode, because it needs an existing source to pass to wndSelectActive.
			case 1:
				this.dpLayer.Visibility = Visibility.Visible;
				this.dpInterval.Visibility = Visibility.Collapsed;
				this.spFilters.Visibility = Visibility.Collapsed;
				this.dpFilterType.Visibility = Visibility.Collapsed;
				this.dpFilterVar.Visibility = Visibility.Collapsed;
				this.dpHideEmpty.Visibility = Visibility.Collapsed;
				this.dpCombine.Visibility = Visibility.Visible;
				if (this.mode == wndEditSource.sourceEditMode.semEdit)
				{
					this.spActive.Visibility = Visibility.Visible;
				}
				else
				{
					this.spActive.Visibility = Visibility.Collapsed;
				}
				this.dpMsgFilter.Visibility = Visibility.Collapsed;
				this.dpMsgGroup.Visibility = Visibility.Collapsed;
				break;
			// Message sources show only the message type filter and the message group.
			case 2:
				this.dpLayer.Visibility = Visibility.Collapsed;
				this.dpInterval.Visibility = Visibility.Collapsed;
				this.spFilters.Visibility = Visibility.Collapsed;
				this.dpFilterType.Visibility = Visibility.Collapsed;
				this.dpFilterVar.Visibility = Visibility.Collapsed;
				this.dpHideEmpty.Visibility = Visibility.Collapsed;
				this.dpCombine.Visibility = Visibility.Collapsed;
				this.spActive.Visibility = Visibility.Collapsed;
				this.dpMsgFilter.Visibility = Visibility.Visible;
				this.dpMsgGroup.Visibility = Visibility.Visible;
				break;
			}
		}

		private void cmbType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			this.RefreshAll();
		}

		private void cmbFilterType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			this.RefreshAll();
		}

		/// <summary>
		/// Keeps the variable names derived from the source name, so "Source4" gives "Source4_"
		/// followed by the localized start, end and interval words.
		/// </summary>
		private void tbName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!base.IsInitialized)
			{
				return;
			}
			if (!base.IsLoaded)
			{
				return;
			}
			// A blank name is skipped so the variable names do not turn into a bare "_" plus a
			// suffix.
			if (this.tbName.Text.Trim() == "")
			{
				return;
			}
			// This overwrites any names picked from the variable combos before the source name was
			// edited.
			this.tbBegin.Text = this.tbName.Text + "_" + ssclib.common_var.Lang.Str(ssclib.common_const.phStart);
			this.tbEnd.Text = this.tbName.Text + "_" + ssclib.common_var.Lang.Str(ssclib.common_const.phEnd);
			this.tbInterval.Text = this.tbName.Text + "_" + ssclib.common_var.Lang.Str(ssclib.common_const.phInterval);
		}

		/// <summary>
		/// The button only opens the drop-down; the selection handler then copies the chosen name
		/// into the text box.
		/// </summary>
		private void btnBegin_Click(object sender, RoutedEventArgs e)
		{
			this.cmbBegin.IsDropDownOpen = true;
		}

		private void btnEnd_Click(object sender, RoutedEventArgs e)
		{
			this.cmbEnd.IsDropDownOpen = true;
		}

		private void btnInterval_Click(object sender, RoutedEventArgs e)
		{
			this.cmbInterval.IsDropDownOpen = true;
		}

		/// <summary>
		/// Lists report variables whose type equals AType exactly, wrapped so the combo shows their
		/// names.
		/// </summary>
		private void GetVariablesByType(ref System.Windows.Controls.ComboBox ACombo, Type AType)
		{
			ACombo.Items.Clear();
			// Without a current report the list stays empty, which leaves the picker button
			// disabled in add mode.
			if (global.currentReport == null)
			{
				return;
			}
			for (int i = 0; i < global.currentReport.Report.Dictionary.Variables.Count; i++)
			{
				StiVariable sti_Var = global.currentReport.Report.Dictionary.Variables[i];
				if (sti_Var.Type == AType)
				{
					ACombo.Items.Add(new wndEditSource.comboVarData(sti_Var));
				}
			}
		}
		
		/// <summary>
		/// Setting Handled to true blocks the keystroke; global.checkInputInt decides this from the
		/// new text, the current text and the range 0 to 60000.
		/// </summary>
		private void numCombine_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			e.Handled = global.checkInputInt(e.Text, ((TextBox)e.Source).Text, 0L, 60000L);
		}

		/// <summary>
		/// Empty or non-numeric text gives a combine value of 0.
		/// </summary>
		private int getCombine()
		{
			int result;
			if (!int.TryParse(this.numCombine.Text, out result))
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Index 1 maps to on-change and 2 to messages; any other index, including 0 and -1, gives
		/// periodic.
		/// </summary>
		private byte getSourceType()
		{
			byte result = common_const.ST_PERIODIC;
			switch (this.cmbType.SelectedIndex)
			{
			case 1:
				result = common_const.ST_ON_CHANGE;
				break;
			case 2:
				result = common_const.ST_MESSAGES;
				break;
			}
			return result;
		}

		/// <summary>
		/// Each check shows a modal warning owned by this window, focuses the field at fault and
		/// returns false so the caller stops before changing anything.
		/// </summary>
		private bool checkSourceName()
		{
			if (this.tbName.Text.Trim() == "")
			{
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phEnterAName), ssclib.common_var.Lang.Str(ssclib.common_const.phEnterNameDataSource), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK)
				{
					Owner = this
				}.ShowDialog();
				this.tbName.Focus();
				return false;
			}
			return true;
		}

		private bool checkBeginName()
		{
			if (this.tbBegin.Text.Trim() == "")
			{
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phEnterAName), ssclib.common_var.Lang.Str(ssclib.common_const.phEnterNameStartVariable), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK)
				{
					Owner = this
				}.ShowDialog();
				this.tbBegin.Focus();
				return false;
			}
			return true;
		}

		private bool checkEndName()
		{
			if (this.tbEnd.Text.Trim() == "")
			{
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phEnterAName), ssclib.common_var.Lang.Str(ssclib.common_const.phEnterNameEndVariable), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK)
				{
					Owner = this
				}.ShowDialog();
				this.tbEnd.Focus();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Compares trimmed names case-sensitively, so "From" and "from" pass as different
		/// variables.
		/// </summary>
		private bool checkMatchName()
		{
			if (this.tbBegin.Text.Trim() == this.tbEnd.Text.Trim())
			{
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phVariablesMatch), ssclib.common_var.Lang.Str(ssclib.common_const.phSelectDifferentVariablesStartEnd), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK)
				{
					Owner = this
				}.ShowDialog();
				this.tbBegin.Focus();
				return false;
			}
			return true;
		}

		/// <summary>
		/// An interval name is required only for periodic sources.
		/// </summary>
		private bool checkIntervalName()
		{
			if (this.getSourceType() == common_const.ST_PERIODIC && this.tbInterval.Text.Trim() == "")
			{
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phEnterAName), ssclib.common_var.Lang.Str(ssclib.common_const.phEnterNameIntervalVariable), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK)
				{
					Owner = this
				}.ShowDialog();
				this.tbInterval.Focus();
				return false;
			}
			return true;
		}

		/// <summary>
		/// No field is focused here because the group is chosen through a separate dialog.
		/// </summary>
		private bool checkMsgGroup()
		{
			if (this.getSourceType() == common_const.ST_MESSAGES && this.msgGroupId == long.MinValue)
			{
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phSelectGroup), ssclib.common_var.Lang.Str(ssclib.common_const.phNeedSelectMsgGroup), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK)
				{
					Owner = this
				}.ShowDialog();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Validates in order: name present, no source with that name, start and end names present
		/// and different, interval for periodic, group for messages. It then creates the source and
		/// closes.
		/// </summary>
		private void doAddSource()
		{
			string sourceName = this.tbName.Text.Trim();
			string beginName = this.tbBegin.Text.Trim();
			string endName = this.tbEnd.Text.Trim();
			string intervalName = this.tbInterval.Text.Trim();
			int layer = this.cmbLayer.SelectedIndex;
			report currentReport = global.currentReport;
			// The existing-source lookup happens first, but its result counts only after the name
			// is known to be non-empty.
			StiDataSource stiDataSource = currentReport.FindReportSourceByName(sourceName);
			byte sourceType = this.getSourceType();
			if (this.checkSourceName())
			{
				if (stiDataSource == null)
				{
					if (this.checkBeginName())
					{
						if (this.checkEndName())
						{
							if (this.checkMatchName())
							{
								if (this.checkIntervalName())
								{
									if (this.checkMsgGroup())
									{
										// Variables that already exist under these names are
										// reused as they are; only missing ones are created.
										StiVariable beginVar = currentReport.FindVariableByName(beginName);
										StiVariable endVar = currentReport.FindVariableByName(endName);
										StiVariable intervalVar = currentReport.FindVariableByName(intervalName);
										// Default range is the last 24 hours; applied at 10:00,
										// the start defaults to 10:00 on the previous day and the
										// end to now.
										DateTime beginDate = DateTime.Now.AddHours(-24.0);
										DateTime endDate = DateTime.Now;
										if (beginVar == null)
										{
											StiVariable newBeginVar = new StiVariable(beginName, typeof(DateTime));
											newBeginVar.AllowUseAsSqlParameter = true;
											newBeginVar.ValueObject = beginDate;
											currentReport.Report.Dictionary.Variables.Add(newBeginVar);
										}
										if (endVar == null)
										{
											StiVariable newEndVar = new StiVariable(endName, typeof(DateTime));
											newEndVar.AllowUseAsSqlParameter = true;
											newEndVar.ValueObject = endDate;
											currentReport.Report.Dictionary.Variables.Add(newEndVar);
										}
										// An interval variable is created only for periodic
										// sources, with 60 as its default value.
										if (sourceType == common_const.ST_PERIODIC && intervalVar == null)
										{
											StiVariable newIntervalVar = new StiVariable(intervalName, typeof(long));
											newIntervalVar.AllowUseAsSqlParameter = true;
											newIntervalVar.ValueObject = 60;
											currentReport.Report.Dictionary.Variables.Add(newIntervalVar);
										}
										// Message type is saved only for message sources; every
										// other type stores 0.
										int msgType = 0;
										if (sourceType == common_const.ST_MESSAGES)
										{
											msgType = this.cmbMsgFilter.SelectedIndex;
										}
										source source = currentReport.AddSource(sourceName, beginName, endName, intervalName, layer, sourceType, this.getCombine(), this.msgGroupId, msgType);
										source.EmptyRows = (byte)this.cmbHideEmpty.SelectedIndex;
										source.Filter = (byte)this.cmbFilterType.SelectedIndex;
										// -1 marks a source with no filter variable.
										if (this.filterVar != null)
										{
											source.FilterVarID = this.filterVar.ID;
										}
										else
										{
											source.FilterVarID = -1L;
										}
										// Dataset and table are both named after the source; the
										// table gets its columns before being added to the
										// dataset.
										source.SourceData = new System.Data.DataSet(sourceName);
										source.SourceTable = new System.Data.DataTable(sourceName);
										System.Data.DataColumn dataColumn = new System.Data.DataColumn(ssclib.common_var.Lang.Str(ssclib.common_const.phTimestamp), Type.GetType("System.DateTime"));
										// The linkCode property names each column apart from its
										// localized caption, which changes with the language.
										dataColumn.ExtendedProperties.Add("linkCode", "colTimestamp");
										source.SourceTable.Columns.Add(dataColumn);
										// Message sources get nine more columns after the
										// timestamp: group, ID, type, text, object, completed
										// time, duration, confirmed time and confirming user.
										if (sourceType == common_const.ST_MESSAGES)
										{
											dataColumn = new System.Data.DataColumn(ssclib.common_var.Lang.Str(ssclib.common_const.phGroupID), Type.GetType("System.Int32"));
											dataColumn.ExtendedProperties.Add("linkCode", "colMsgGroupId");
											source.SourceTable.Columns.Add(dataColumn);
											dataColumn = new System.Data.DataColumn(ssclib.common_var.Lang.Str(ssclib.common_const.phMsgID), Type.GetType("System.Int32"));
											dataColumn.ExtendedProperties.Add("linkCode", "colMsgId");
											source.SourceTable.Columns.Add(dataColumn);
											dataColumn = new System.Data.DataColumn(ssclib.common_var.Lang.Str(ssclib.common_const.phType), Type.GetType("System.Int32"));
											dataColumn.ExtendedProperties.Add("linkCode", "colMsgType");
											source.SourceTable.Columns.Add(dataColumn);
											dataColumn = new System.Data.DataColumn(ssclib.common_var.Lang.Str(ssclib.common_const.phMessageText), Type.GetType("System.String"));
											dataColumn.ExtendedProperties.Add("linkCode", "colMsgText");
											source.SourceTable.Columns.Add(dataColumn);
											dataColumn = new System.Data.DataColumn(ssclib.common_var.Lang.Str(ssclib.common_const.phObject), Type.GetType("System.String"));
											dataColumn.ExtendedProperties.Add("linkCode", "colMsgObject");
											source.SourceTable.Columns.Add(dataColumn);
											dataColumn = new System.Data.DataColumn(ssclib.common_var.Lang.Str(ssclib.common_const.phCompleted), Type.GetType("System.DateTime"));
											dataColumn.ExtendedProperties.Add("linkCode", "colMsgRecover");
											source.SourceTable.Columns.Add(dataColumn);
											dataColumn = new System.Data.DataColumn(ssclib.common_var.Lang.Str(ssclib.common_const.phDuration), Type.GetType("System.TimeSpan"));
											dataColumn.ExtendedProperties.Add("linkCode", "colMsgDuration");
											source.SourceTable.Columns.Add(dataColumn);
											dataColumn = new System.Data.DataColumn(ssclib.common_var.Lang.Str(ssclib.common_const.phConfirmed), Type.GetType("System.DateTime"));
											dataColumn.ExtendedProperties.Add("linkCode", "colMsgConfirm");
											source.SourceTable.Columns.Add(dataColumn);
											dataColumn = new System.Data.DataColumn(ssclib.common_var.Lang.Str(ssclib.common_const.phConfirmedUser), Type.GetType("System.String"));
											dataColumn.ExtendedProperties.Add("linkCode", "colMsgUser");
											source.SourceTable.Columns.Add(dataColumn);
										}
										// The dataset is registered with the report under a fixed
										// data name, then Synchronize updates the report
										// dictionary from registered data and the designer view is
										// refreshed.
										source.SourceData.Tables.Add(source.SourceTable);
										currentReport.Report.RegData("Simple-Scada Base", source.SourceData);
										currentReport.Report.Dictionary.Synchronize();
										global.currentDesigner.InvokeRefreshDictionary();
										base.Close();
										return;
									}
								}
							}
						}
					}
				}
				else
				{
					// A source with the same name already exists, so nothing is created and the
					// name field gets focus.
					new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phAlreadyExists), ssclib.common_var.Lang.Str(ssclib.common_const.phSourceAlreadyExists), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK)
					{
						Owner = this
					}.ShowDialog();
					this.tbName.Focus();
				}
			}
		}

		/// <summary>
		/// Runs the same checks as adding except the duplicate-name test, creates missing variables
		/// the same way, then writes the control values into editSource.
		/// </summary>
		private void doEditSource()
		{
			string sourceName = this.tbName.Text.Trim();
			string beginName = this.tbBegin.Text.Trim();
			string endName = this.tbEnd.Text.Trim();
			string intervalName = this.tbInterval.Text.Trim();
			report currentReport = global.currentReport;
			byte sourceType = this.getSourceType();
			if (this.checkSourceName())
			{
				if (this.checkBeginName())
				{
					if (this.checkEndName())
					{
						if (this.checkMatchName())
						{
							if (this.checkIntervalName())
							{
								if (this.checkMsgGroup())
								{
									if (this.editSource != null)
									{
										StiVariable beginVar = currentReport.FindVariableByName(beginName);
										StiVariable endVar = currentReport.FindVariableByName(endName);
										StiVariable intervalVar = currentReport.FindVariableByName(intervalName);
										DateTime beginDate = DateTime.Now.AddHours(-24.0);
										DateTime endDate = DateTime.Now;
										if (beginVar == null)
										{
											StiVariable newBeginVar = new StiVariable(beginName, typeof(DateTime));
											newBeginVar.AllowUseAsSqlParameter = true;
											newBeginVar.ValueObject = beginDate;
											currentReport.Report.Dictionary.Variables.Add(newBeginVar);
										}
										if (endVar == null)
										{
											StiVariable newEndVar = new StiVariable(endName, typeof(DateTime));
											newEndVar.AllowUseAsSqlParameter = true;
											newEndVar.ValueObject = endDate;
											currentReport.Report.Dictionary.Variables.Add(newEndVar);
										}
										if (sourceType == common_const.ST_PERIODIC && intervalVar == null)
										{
											StiVariable newIntervalVar = new StiVariable(intervalName, typeof(long));
											newIntervalVar.AllowUseAsSqlParameter = true;
											newIntervalVar.ValueObject = 60;
											currentReport.Report.Dictionary.Variables.Add(newIntervalVar);
										}
										this.editSource.BeginName = beginName;
										this.editSource.EndName = endName;
										// The interval name changes only for periodic sources and
										// the group and message type only for message sources, so
										// the other types keep their previous values.
										if (sourceType == common_const.ST_PERIODIC)
										{
											this.editSource.IntervalName = intervalName;
										}
										if (sourceType == common_const.ST_MESSAGES)
										{
											this.editSource.MsgGroupID = this.msgGroupId;
											this.editSource.MsgType = this.cmbMsgFilter.SelectedIndex;
										}
										// The name changes through Rename, not by assigning a
										// field.
										this.editSource.Rename(sourceName);
										this.editSource.Periodic = sourceType;
										this.editSource.Layer = this.cmbLayer.SelectedIndex;
										this.editSource.Combine = this.getCombine();
										this.editSource.EmptyRows = (byte)this.cmbHideEmpty.SelectedIndex;
										this.editSource.Filter = (byte)this.cmbFilterType.SelectedIndex;
										if (this.filterVar != null)
										{
											this.editSource.FilterVarID = this.filterVar.ID;
										}
										else
										{
											this.editSource.FilterVarID = -1L;
										}
										global.currentDesigner.InvokeRefreshDictionary();
										base.Close();
										return;
									}
									// Reached only when no source was given through setSource.
									new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phNotFoundHe) + "!", ssclib.common_var.Lang.Str(ssclib.common_const.phEditableSourceNotFound), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK)
									{
										Owner = this
									}.ShowDialog();
									this.tbName.Focus();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A source may not share the report's own name; the comparison uses the trimmed text and
		/// is case-sensitive.
		/// </summary>
		private void btnApply_Click(object sender, RoutedEventArgs e)
		{
			if (global.currentReport != null && this.tbName.Text.Trim() == global.currentReport.ReportName)
			{
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phInvalidName), ssclib.common_var.Lang.Str(ssclib.common_const.phDataSourceReportNameError), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK)
				{
					Owner = this
				}.ShowDialog();
				this.tbName.Focus();
				return;
			}
			// Mode alone decides between updating the given source and creating a new one.
			if (this.mode == wndEditSource.sourceEditMode.semEdit)
			{
				this.doEditSource();
				return;
			}
			this.doAddSource();
		}

		/// <summary>
		/// Copies the chosen variable name into the text box; selections before load and null
		/// selections, such as while the list is cleared, are ignored.
		/// </summary>
		private void cmbBegin_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (!base.IsLoaded)
			{
				return;
			}
			if (this.cmbBegin.SelectedItem != null)
			{
				this.tbBegin.Text = this.cmbBegin.SelectedItem.ToString();
			}
		}

		private void cmbInterval_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (!base.IsLoaded)
			{
				return;
			}
			if (this.cmbInterval.SelectedItem != null)
			{
				this.tbInterval.Text = this.cmbInterval.SelectedItem.ToString();
			}
		}

		private void cmbEnd_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (!base.IsLoaded)
			{
				return;
			}
			if (this.cmbEnd.SelectedItem != null)
			{
				this.tbEnd.Text = this.cmbEnd.SelectedItem.ToString();
			}
		}

		/// <summary>
		/// If the selection dialog returns no variable, the previous filter variable stays.
		/// </summary>
		private void btnFilterVar_Click(object sender, RoutedEventArgs e)
		{
			wndSelectVar varWindow = new wndSelectVar();
			varWindow.Owner = this;
			varWindow.ShowDialog();
			if (varWindow.selectedVar != null)
			{
				this.filterVar = varWindow.selectedVar;
				this.tbFilterVar.Text = this.filterVar.Name;
			}
		}

		/// <summary>
		/// Lets wndSelectActive work on the edited source; the button shows only for by-change
		/// sources in edit mode.
		/// </summary>
		private void btnActive_Click(object sender, RoutedEventArgs e)
		{
			new wndSelectActive(ref this.editSource)
			{
				Owner = this
			}.ShowDialog();
		}

		private void cmbMsgLink_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (!base.IsLoaded)
			{
				return;
			}
			this.RefreshAll();
		}

		/// <summary>
		/// A group ID of long.MinValue from the dialog means nothing was chosen, so the current
		/// group stays.
		/// </summary>
		private void btndpMsgGroup_Click(object sender, RoutedEventArgs e)
		{
			wndSelectMsgGroup groupWindow = new wndSelectMsgGroup();
			groupWindow.Owner = this;
			groupWindow.ShowDialog();
			if (groupWindow.groupId != long.MinValue)
			{
				this.msgGroupId = groupWindow.groupId;
				this.msgGroupName = groupWindow.groupName;
				this.tbdpMsgGroup.Text = this.msgGroupName;
			}
		}

		private void tbdpMsgGroup_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Clicking the group text box opens the same dialog; the handler does not use its
			// event arguments, so passing null is enough.
			this.btndpMsgGroup_Click(sender, null);
		}

		private void tbFilterVar_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Clicking the filter variable text box opens the same selection dialog as its button.
			this.btnFilterVar_Click(sender, null);
		}
	}
}
