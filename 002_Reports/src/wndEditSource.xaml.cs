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
	public class wndEditSource : Window, System.Windows.Markup.IComponentConnector
	{
		public enum sourceEditMode
		{
			semAdd,
			semEdit
		}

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
				return "";
			}
		}
		private wndEditSource.sourceEditMode mode;
		private source editSource;
		private variable filterVar;
		private long msgGroupId;
		private string msgGroupName;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal StackPanel stLeftColumn;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblName;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.TextBox tbName;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.ComboBox cmbType;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblType;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblTypeHint;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.ComboBox cmbBegin;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.TextBox tbBegin;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Button btnBegin;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblBegin;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblBeginHint;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal DockPanel dpInterval;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.ComboBox cmbInterval;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.TextBox tbInterval;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Button btnInterval;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblInterval;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblIntervalHint;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal DockPanel dpMsgGroup;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.TextBox tbdpMsgGroup;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Button btndpMsgGroup;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lbldpMsgGroup;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lbldpMsgGroupHint;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal DockPanel dpCombine;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.TextBox numCombine;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblCombine;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblCombineHint;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal StackPanel stRightColumn;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal DockPanel dpLayer;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.ComboBox cmbLayer;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblLayer;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblLayerHint;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal DockPanel dpMsgFilter;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.ComboBox cmbMsgFilter;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblMsgFilter;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblMsgFilterHint;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.ComboBox cmbEnd;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.TextBox tbEnd;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Button btnEnd;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblEnd;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblEndHint;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal StackPanel spActive;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblActive;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Button btnActive;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal DockPanel dpHideEmpty;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.ComboBox cmbHideEmpty;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblHideEmpty;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblHideEmptyHint;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal StackPanel spFilters;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblFilterTitle;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal DockPanel dpFilterType;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.ComboBox cmbFilterType;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblFilterType;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblFilterTypeHint;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal DockPanel dpFilterVar;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.TextBox tbFilterVar;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Button btnFilterVar;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblFilterVar;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Label lblFilterVarHint;
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Windows.Controls.Button btnApply;
		private bool _contentLoaded;

		public wndEditSource(sourceEditMode mode)
		{
			this.InitializeComponent();
			this.mode = mode;
			this.msgGroupId = long.MinValue;
			this.msgGroupName = "";
			this.RefreshLanguage();
		}

		public void setSource(ref source src)
		{
			this.editSource = src;
			this.msgGroupName = global.FindMsgGroupById(this, src.MsgGroupID);
			this.msgGroupId = src.MsgGroupID;
			this.tbdpMsgGroup.Text = this.msgGroupName;
			if (this.msgGroupName == "")
			{
				this.msgGroupId = long.MinValue;
			}
			this.filterVar = ssclib.common_var.FindProjectVariableByID(src.FilterVarID);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.GetVariablesByType(ref this.cmbBegin, typeof(DateTime));
			this.GetVariablesByType(ref this.cmbEnd, typeof(DateTime));
			this.GetVariablesByType(ref this.cmbInterval, typeof(long));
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
			if (this.mode == wndEditSource.sourceEditMode.semEdit)
			{
				base.Title = ssclib.common_var.Lang.Str(ssclib.common_const.phEditDataSource);
				this.btnApply.Content = ssclib.common_var.Lang.StrUpper(ssclib.common_const.phApply);
				this.tbName.Text = this.editSource.SourceName;
				this.cmbLayer.SelectedIndex = this.editSource.Layer;
				this.cmbFilterType.SelectedIndex = (int)this.editSource.Filter;
				switch (this.editSource.Periodic)
				{
				case 0:
					this.cmbType.SelectedIndex = 1;
					break;
				case 1:
					this.cmbType.SelectedIndex = 0;
					break;
				case 2:
					this.cmbType.SelectedIndex = 2;
					break;
				}
				this.tbBegin.Text = this.editSource.BeginName;
				this.tbEnd.Text = this.editSource.EndName;
				this.cmbHideEmpty.SelectedIndex = (int)this.editSource.EmptyRows;
				this.cmbMsgFilter.SelectedIndex = this.editSource.MsgType;
				if (this.editSource.Periodic == 1)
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
				int num = global.currentReport.Report.DataSources.Count + 1;
				this.tbName.Text = ssclib.common_var.Lang.Str(ssclib.common_const.phSource) + num;
				this.tbBegin.Text = this.tbName.Text + "_" + ssclib.common_var.Lang.Str(ssclib.common_const.phStart);
				this.tbEnd.Text = this.tbName.Text + "_" + ssclib.common_var.Lang.Str(ssclib.common_const.phEnd);
				this.tbInterval.Text = this.tbName.Text + "_" + ssclib.common_var.Lang.Str(ssclib.common_const.phInterval);
				this.btnBegin.IsEnabled = (this.cmbBegin.Items.Count != 0);
				this.btnEnd.IsEnabled = (this.cmbEnd.Items.Count != 0);
				this.btnInterval.IsEnabled = (this.cmbInterval.Items.Count != 0);
				this.RefreshAll();
				this.tbName.Focus();
			}
		}

		private void RefreshLanguage()
		{
			base.Title = ssclib.common_var.Lang.Str(ssclib.common_const.phNewDataSource);
			this.lblName.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phSourceName) + ":";
			this.btnActive.Content = ssclib.common_var.Lang.StrLower(ssclib.common_const.phSelectActive);
			this.lblType.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phSourceType) + ":";
			this.tbName.Text = ssclib.common_var.Lang.Str(ssclib.common_const.phData);
			this.cmbType.Items.Clear();
			this.cmbType.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phPeriodic));
			this.cmbType.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phByChange));
			this.cmbType.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phMessages));
			this.lblLayer.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phLayer) + ":";
			this.cmbLayer.Items.Clear();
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
			this.cmbHideEmpty.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phHideAroundEdges));
			this.cmbHideEmpty.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phShowAll));
			this.cmbHideEmpty.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phHideAll));
			this.lblFilterTitle.Content = ssclib.common_var.Lang.StrUpper(ssclib.common_const.phFilters);
			this.lblFilterType.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phFilterType) + ":";
			this.lblFilterVar.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phVariable) + ":";
			this.cmbFilterType.Items.Clear();
			this.cmbFilterType.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phNoFilter));
			this.cmbFilterType.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phByVariable));
			this.cmbMsgFilter.Items.Clear();
			this.cmbMsgFilter.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phAllMessages));
			this.cmbMsgFilter.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phAlarmsOnly));
			this.cmbMsgFilter.Items.Add(ssclib.common_var.Lang.StrLower(ssclib.common_const.phWarningsOnly));
			this.lblMsgFilter.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phMsgType) + ":";
			this.lbldpMsgGroup.Content = ssclib.common_var.Lang.Str(ssclib.common_const.phMsgGroup) + ":";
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

		private void RefreshAll()
		{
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
			if (this.tbName.Text.Trim() == "")
			{
				return;
			}
			this.tbBegin.Text = this.tbName.Text + "_" + ssclib.common_var.Lang.Str(ssclib.common_const.phStart);
			this.tbEnd.Text = this.tbName.Text + "_" + ssclib.common_var.Lang.Str(ssclib.common_const.phEnd);
			this.tbInterval.Text = this.tbName.Text + "_" + ssclib.common_var.Lang.Str(ssclib.common_const.phInterval);
		}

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

		private void GetVariablesByType(ref System.Windows.Controls.ComboBox ACombo, Type AType)
		{
			ACombo.Items.Clear();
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
		
		private void numCombine_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			e.Handled = global.checkInputInt(e.Text, ((TextBox)e.Source).Text, 0L, 60000L);
		}

		private int getCombine()
		{
			int result;
			if (!int.TryParse(this.numCombine.Text, out result))
			{
				result = 0;
			}
			return result;
		}

		private byte getSourceType()
		{
			byte result = 1;
			switch (this.cmbType.SelectedIndex)
			{
			case 1:
				result = 0;
				break;
			case 2:
				result = 2;
				break;
			}
			return result;
		}

		private bool checkSourceName()
		{
			if (this.tbName.Text.Trim() == "")
			{
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phEnterAName), ssclib.common_var.Lang.Str(ssclib.common_const.phEnterNameDataSource), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOk)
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
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phEnterAName), ssclib.common_var.Lang.Str(ssclib.common_const.phEnterNameStartVariable), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOk)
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
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phEnterAName), ssclib.common_var.Lang.Str(ssclib.common_const.phEnterNameEndVariable), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOk)
				{
					Owner = this
				}.ShowDialog();
				this.tbEnd.Focus();
				return false;
			}
			return true;
		}

		private bool checkMatchName()
		{
			if (this.tbBegin.Text.Trim() == this.tbEnd.Text.Trim())
			{
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phVariablesMatch), ssclib.common_var.Lang.Str(ssclib.common_const.phSelectDifferentVariablesStartEnd), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOk)
				{
					Owner = this
				}.ShowDialog();
				this.tbBegin.Focus();
				return false;
			}
			return true;
		}

		private bool checkIntervalName()
		{
			if (this.getSourceType() == 1 && this.tbInterval.Text.Trim() == "")
			{
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phEnterAName), ssclib.common_var.Lang.Str(ssclib.common_const.phEnterNameIntervalVariable), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOk)
				{
					Owner = this
				}.ShowDialog();
				this.tbInterval.Focus();
				return false;
			}
			return true;
		}

		private bool checkMsgGroup()
		{
			if (this.getSourceType() == 2 && this.msgGroupId == long.MinValue)
			{
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phSelectGroup), ssclib.common_var.Lang.Str(ssclib.common_const.phNeedSelectMsgGroup), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOk)
				{
					Owner = this
				}.ShowDialog();
				return false;
			}
			return true;
		}

		private void doAddSource()
		{
			string text = this.tbName.Text.Trim();
			string text2 = this.tbBegin.Text.Trim();
			string text3 = this.tbEnd.Text.Trim();
			string text4 = this.tbInterval.Text.Trim();
			int num = this.cmbLayer.SelectedIndex;
			report currentReport = global.currentReport;
			StiDataSource stiDataSource = currentReport.FindReportSourceByName(text);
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
										StiVariable stiVariable = currentReport.FindVariableByName(text2);
										StiVariable stiVariable2 = currentReport.FindVariableByName(text3);
										StiVariable stiVariable3 = currentReport.FindVariableByName(text4);
										DateTime beginDate = DateTime.Now.AddHours(-24.0);
										DateTime endDate = DateTime.Now;
										if (stiVariable == null)
										{
											StiVariable stiVariable4 = new StiVariable(text2, typeof(DateTime));
											stiVariable4.AllowUseAsSqlParameter = true;
											stiVariable4.ValueObject = beginDate;
											currentReport.Report.Dictionary.Variables.Add(stiVariable4);
										}
										if (stiVariable2 == null)
										{
											StiVariable stiVariable5 = new StiVariable(text3, typeof(DateTime));
											stiVariable5.AllowUseAsSqlParameter = true;
											stiVariable5.ValueObject = endDate;
											currentReport.Report.Dictionary.Variables.Add(stiVariable5);
										}
										if (sourceType == 1 && stiVariable3 == null)
										{
											StiVariable stiVariable6 = new StiVariable(text4, typeof(long));
											stiVariable6.AllowUseAsSqlParameter = true;
											stiVariable6.ValueObject = 60;
											currentReport.Report.Dictionary.Variables.Add(stiVariable6);
										}
										int sqlRunFlag = 0;
										if (sourceType == 2)
										{
											sqlRunFlag = this.cmbMsgFilter.SelectedIndex;
										}
										source source = currentReport.AddSource(text, text2, text3, text4, num, sourceType, this.getCombine(), this.msgGroupId, sqlRunFlag);
										source.EmptyRows = (byte)this.cmbHideEmpty.SelectedIndex;
										source.Filter = (byte)this.cmbFilterType.SelectedIndex;
										if (this.filterVar != null)
										{
											source.FilterVarID = this.filterVar.ID;
										}
										else
										{
											source.FilterVarID = -1L;
										}
										source.SourceData = new System.Data.DataSet(text);
										source.SourceTable = new System.Data.DataTable(text);
										System.Data.DataColumn dataColumn = new System.Data.DataColumn(ssclib.common_var.Lang.Str(ssclib.common_const.phTimestamp), Type.GetType("System.DateTime"));
										dataColumn.ExtendedProperties.Add("linkCode", "colTimestamp");
										source.SourceTable.Columns.Add(dataColumn);
										if (sourceType == 2)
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
					new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phAlreadyExists), ssclib.common_var.Lang.Str(ssclib.common_const.phSourceAlreadyExists), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOk)
					{
						Owner = this
					}.ShowDialog();
					this.tbName.Focus();
				}
			}
		}

		private void doEditSource()
		{
			string text = this.tbName.Text.Trim();
			string text2 = this.tbBegin.Text.Trim();
			string text3 = this.tbEnd.Text.Trim();
			string text4 = this.tbInterval.Text.Trim();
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
										StiVariable stiVariable = currentReport.FindVariableByName(text2);
										StiVariable stiVariable2 = currentReport.FindVariableByName(text3);
										StiVariable stiVariable3 = currentReport.FindVariableByName(text4);
										DateTime beginDate = DateTime.Now.AddHours(-24.0);
										DateTime endDate = DateTime.Now;
										if (stiVariable == null)
										{
											StiVariable stiVariable4 = new StiVariable(text2, typeof(DateTime));
											stiVariable4.AllowUseAsSqlParameter = true;
											stiVariable4.ValueObject = beginDate;
											currentReport.Report.Dictionary.Variables.Add(stiVariable4);
										}
										if (stiVariable2 == null)
										{
											StiVariable stiVariable5 = new StiVariable(text3, typeof(DateTime));
											stiVariable5.AllowUseAsSqlParameter = true;
											stiVariable5.ValueObject = endDate;
											currentReport.Report.Dictionary.Variables.Add(stiVariable5);
										}
										if (sourceType == 1 && stiVariable3 == null)
										{
											StiVariable stiVariable6 = new StiVariable(text4, typeof(long));
											stiVariable6.AllowUseAsSqlParameter = true;
											stiVariable6.ValueObject = 60;
											currentReport.Report.Dictionary.Variables.Add(stiVariable6);
										}
										this.editSource.BeginName = text2;
										this.editSource.EndName = text3;
										if (sourceType == 1)
										{
											this.editSource.IntervalName = text4;
										}
										if (sourceType == 2)
										{
											this.editSource.MsgGroupID = this.msgGroupId;
											this.editSource.MsgType = this.cmbMsgFilter.SelectedIndex;
										}
										this.editSource.Rename(text);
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
									new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phNotFoundHe) + "!", ssclib.common_var.Lang.Str(ssclib.common_const.phEditableSourceNotFound), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOk)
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

		private void btnApply_Click(object sender, RoutedEventArgs e)
		{
			if (global.currentReport != null && this.tbName.Text.Trim() == global.currentReport.ReportName)
			{
				new wndMessageBox(ssclib.common_var.Lang.Str(ssclib.common_const.phInvalidName), ssclib.common_var.Lang.Str(ssclib.common_const.phDataSourceReportNameError), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOk)
				{
					Owner = this
				}.ShowDialog();
				this.tbName.Focus();
				return;
			}
			if (this.mode == wndEditSource.sourceEditMode.semEdit)
			{
				this.doEditSource();
				return;
			}
			this.doAddSource();
		}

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

		private void btnFilterVar_Click(object sender, RoutedEventArgs e)
		{
			wndSelectVar wndSelectVar = new wndSelectVar();
			wndSelectVar.Owner = this;
			wndSelectVar.ShowDialog();
			this.filterVar = wndSelectVar.selectedVar;
			if (this.filterVar != null)
			{
				this.tbFilterVar.Text = this.filterVar.Name;
			}
		}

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

		private void btndpMsgGroup_Click(object sender, RoutedEventArgs e)
		{
			wndSelectMsgGroup wndSelectMsgGroup = new wndSelectMsgGroup();
			wndSelectMsgGroup.Owner = this;
			wndSelectMsgGroup.ShowDialog();
			if (wndSelectMsgGroup.groupId != long.MinValue)
			{
				this.msgGroupId = wndSelectMsgGroup.groupId;
				this.msgGroupName = wndSelectMsgGroup.groupName;
				this.tbdpMsgGroup.Text = this.msgGroupName;
			}
		}

		private void tbdpMsgGroup_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.btndpMsgGroup_Click(sender, null);
		}

		private void tbFilterVar_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.btnFilterVar_Click(sender, null);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Uri resourceLocator = new Uri("/Reports;component/windows/wndeditsource.xaml", UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((wndEditSource)target).Loaded += new RoutedEventHandler(this.Window_Loaded);
				return;
			case 2:
				this.stLeftColumn = (StackPanel)target;
				return;
			case 3:
				this.lblName = (System.Windows.Controls.Label)target;
				return;
			case 4:
				this.tbName = (System.Windows.Controls.TextBox)target;
				this.tbName.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.tbName_TextChanged);
				return;
			case 5:
				this.cmbType = (System.Windows.Controls.ComboBox)target;
				this.cmbType.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbType_SelectionChanged);
				return;
			case 6:
				this.lblType = (System.Windows.Controls.Label)target;
				return;
			case 7:
				this.lblTypeHint = (System.Windows.Controls.Label)target;
				return;
			case 8:
				this.cmbBegin = (System.Windows.Controls.ComboBox)target;
				this.cmbBegin.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbBegin_SelectionChanged);
				return;
			case 9:
				this.tbBegin = (System.Windows.Controls.TextBox)target;
				return;
			case 10:
				this.btnBegin = (System.Windows.Controls.Button)target;
				this.btnBegin.Click += new RoutedEventHandler(this.btnBegin_Click);
				return;
			case 11:
				this.lblBegin = (System.Windows.Controls.Label)target;
				return;
			case 12:
				this.lblBeginHint = (System.Windows.Controls.Label)target;
				return;
			case 13:
				this.dpInterval = (DockPanel)target;
				return;
			case 14:
				this.cmbInterval = (System.Windows.Controls.ComboBox)target;
				this.cmbInterval.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbInterval_SelectionChanged);
				return;
			case 15:
				this.tbInterval = (System.Windows.Controls.TextBox)target;
				return;
			case 16:
				this.btnInterval = (System.Windows.Controls.Button)target;
				this.btnInterval.Click += new RoutedEventHandler(this.btnInterval_Click);
				return;
			case 17:
				this.lblInterval = (System.Windows.Controls.Label)target;
				return;
			case 18:
				this.lblIntervalHint = (System.Windows.Controls.Label)target;
				return;
			case 19:
				this.dpMsgGroup = (DockPanel)target;
				return;
			case 20:
				this.tbdpMsgGroup = (System.Windows.Controls.TextBox)target;
				this.tbdpMsgGroup.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.tbdpMsgGroup_PreviewMouseLeftButtonDown);
				return;
			case 21:
				this.btndpMsgGroup = (System.Windows.Controls.Button)target;
				this.btndpMsgGroup.Click += new RoutedEventHandler(this.btndpMsgGroup_Click);
				return;
			case 22:
				this.lbldpMsgGroup = (System.Windows.Controls.Label)target;
				return;
			case 23:
				this.lbldpMsgGroupHint = (System.Windows.Controls.Label)target;
				return;
			case 24:
				this.dpCombine = (DockPanel)target;
				return;
			case 25:
				this.numCombine = (System.Windows.Controls.TextBox)target;
				this.numCombine.PreviewTextInput += new TextCompositionEventHandler(this.numCombine_PreviewTextInput);
				return;
			case 26:
				this.lblCombine = (System.Windows.Controls.Label)target;
				return;
			case 27:
				this.lblCombineHint = (System.Windows.Controls.Label)target;
				return;
			case 28:
				this.stRightColumn = (StackPanel)target;
				return;
			case 29:
				this.dpLayer = (DockPanel)target;
				return;
			case 30:
				this.cmbLayer = (System.Windows.Controls.ComboBox)target;
				return;
			case 31:
				this.lblLayer = (System.Windows.Controls.Label)target;
				return;
			case 32:
				this.lblLayerHint = (System.Windows.Controls.Label)target;
				return;
			case 33:
				this.dpMsgFilter = (DockPanel)target;
				return;
			case 34:
				this.cmbMsgFilter = (System.Windows.Controls.ComboBox)target;
				return;
			case 35:
				this.lblMsgFilter = (System.Windows.Controls.Label)target;
				return;
			case 36:
				this.lblMsgFilterHint = (System.Windows.Controls.Label)target;
				return;
			case 37:
				this.cmbEnd = (System.Windows.Controls.ComboBox)target;
				this.cmbEnd.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbEnd_SelectionChanged);
				return;
			case 38:
				this.tbEnd = (System.Windows.Controls.TextBox)target;
				return;
			case 39:
				this.btnEnd = (System.Windows.Controls.Button)target;
				this.btnEnd.Click += new RoutedEventHandler(this.btnEnd_Click);
				return;
			case 40:
				this.lblEnd = (System.Windows.Controls.Label)target;
				return;
			case 41:
				this.lblEndHint = (System.Windows.Controls.Label)target;
				return;
			case 42:
				this.spActive = (StackPanel)target;
				return;
			case 43:
				this.lblActive = (System.Windows.Controls.Label)target;
				return;
			case 44:
				this.btnActive = (System.Windows.Controls.Button)target;
				this.btnActive.Click += new RoutedEventHandler(this.btnActive_Click);
				return;
			case 45:
				this.dpHideEmpty = (DockPanel)target;
				return;
			case 46:
				this.cmbHideEmpty = (System.Windows.Controls.ComboBox)target;
				return;
			case 47:
				this.lblHideEmpty = (System.Windows.Controls.Label)target;
				return;
			case 48:
				this.lblHideEmptyHint = (System.Windows.Controls.Label)target;
				return;
			case 49:
				this.spFilters = (StackPanel)target;
				return;
			case 50:
				this.lblFilterTitle = (System.Windows.Controls.Label)target;
				return;
			case 51:
				this.dpFilterType = (DockPanel)target;
				return;
			case 52:
				this.cmbFilterType = (System.Windows.Controls.ComboBox)target;
				this.cmbFilterType.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbFilterType_SelectionChanged);
				return;
			case 53:
				this.lblFilterType = (System.Windows.Controls.Label)target;
				return;
			case 54:
				this.lblFilterTypeHint = (System.Windows.Controls.Label)target;
				return;
			case 55:
				this.dpFilterVar = (DockPanel)target;
				return;
			case 56:
				this.tbFilterVar = (System.Windows.Controls.TextBox)target;
				this.tbFilterVar.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.tbFilterVar_PreviewMouseLeftButtonDown);
				return;
			case 57:
				this.btnFilterVar = (System.Windows.Controls.Button)target;
				this.btnFilterVar.Click += new RoutedEventHandler(this.btnFilterVar_Click);
				return;
			case 58:
				this.lblFilterVar = (System.Windows.Controls.Label)target;
				return;
			case 59:
				this.lblFilterVarHint = (System.Windows.Controls.Label)target;
				return;
			case 60:
				this.btnApply = (System.Windows.Controls.Button)target;
				this.btnApply.Click += new RoutedEventHandler(this.btnApply_Click);
				return;
			}
			this._contentLoaded = true;
		}
	}
}
