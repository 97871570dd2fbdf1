/*
 * Drives the report manager's main window. The constructor sets up the shared report and variable
 * lists, the library, and a log whose message requests open as this app's message boxes. On load
 * it lists project folders that are not hidden and contain Project.spr. Choosing a project sets
 * the shared project name and paths, reloads the project version, and rebuilds the report tree
 * from *.rin files under a new-report entry. Selecting a report makes it the shared current report
 * and fills the side panel, reading the version from the file header. Create, edit, rename and
 * delete all act on that current report, and create and edit hide this window behind the editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ssclib;

namespace Reports
{
	/// <summary>
	/// Interaction logic for wndMain.xaml
	/// </summary>
	public partial class wndMain : Window
	{
		public wndMain()
		{
			InitializeComponent();

			// Lists and library are set up before the log exists. The message event is wired
			// before WriteOptions, so any message the log raises from then on goes through
			// LogOnShowMessageEvent.
			initReports();

			common_var.Log = new log("Reports-log.txt", true, true);
			common_var.Log.OnShowMessageEvent += LogOnShowMessageEvent;
			common_var.Log.WriteOptions();
		}

		private void initReports()
		{
			// Capacities 8 and 32 are only initial sizes; both lists grow as reports and variables
			// are added.
			@global.currentReportsList = new List<report>(8);
			common_var.currentVariablesList = new List<variable>(32);

			common_var.initSscLib(common_const.versionType.Free, common_const.appTypeEnum.aptReports);
		}

		//---------------------------------------------------

		private void LogOnShowMessageEvent(string title, string msg, common_const.mbIconType icon, common_const.mbButtonsType buttons, double x, double y, object owner)
		{
			// Owner and position are applied only when the log passes an owner, which must be a
			// Window for the cast to succeed. Without one, the box opens at its default startup
			// location. ShowDialog blocks until the box closes, and its result is not passed back
			// to the log.
			var msgBox = new wndMessageBox(title, msg, icon, buttons);
			if (owner != null)
			{
				msgBox.Owner = (Window)owner;
				var point = new System.Windows.Point(x, y);
				msgBox.setCoord(point);
			}
			msgBox.ShowDialog();
		}
		//---------------------------------------------------

		private void wndMain_Loaded(object sender, RoutedEventArgs e)
		{
			// Captions are filled and projects listed first. The name label, both action panels
			// and the report tree stay hidden until RefreshReports and RefreshInfo show them after
			// a selection.
			RefreshLanguage();
			RefreshProjects();
			lblReportName.Visibility = Visibility.Hidden;
			spNewReport.Visibility = Visibility.Hidden;
			spEditReport.Visibility = Visibility.Hidden;
			tvReports.Visibility = Visibility.Hidden;
		}
		//---------------------------------------------------

		private void RefreshLanguage()
		{
			// Every caption comes from the current language table. StrUpper gives button casing,
			// StrLower gives field-title casing, and field titles get a trailing colon.
			Title = common_var.Lang.Str(common_const.phEditorTitle);
			lblProjects.Text = common_var.Lang.Str(common_const.phProjects);
			lblReports.Text = common_var.Lang.Str(common_const.phReports);
			lblReportName.Text = common_var.Lang.Str(common_const.phReportName);
			lblCreateReportHint.Text = common_var.Lang.Str(common_const.phCreateReportHint);
			lblNewReportName.Content = common_var.Lang.Str(common_const.phReportName) + ":";
			btnCreate.Content = common_var.Lang.StrUpper(common_const.phCreate);
			btnEditReport.Content = common_var.Lang.StrUpper(common_const.phChange);
			btnDeleteReport.Content = common_var.Lang.StrUpper(common_const.phDelete);
			btnRenameReport.Content = common_var.Lang.StrUpper(common_const.phRenameReport);
			lblReportCreationTitle.Content = common_var.Lang.StrLower(common_const.phCreated) + ":";
			lblReportVersionTitle.Content = common_var.Lang.StrLower(common_const.phVersion) + ":";
			lblSelectProject.Text = common_var.Lang.Str(common_const.phSelectProject);
		}
		//---------------------------------------------------

		private void RefreshProjects()
		{
			// Items are cleared first, so a repeated call does not list projects twice.
			tvProjects.Items.Clear();
			try
			{
				var pathOfProject = new DirectoryInfo(common_var.pthProjects);
				if (Directory.Exists(common_var.pthProjects))
				{
					foreach (var folder in pathOfProject.GetDirectories())
					{
						// A folder counts as a project only if it is not hidden and holds
						// Project.spr. The item shows the folder name, which
						// tvProjects_SelectedItemChanged later trims and joins to pthProjects.
						if (!(folder.Attributes.HasFlag(FileAttributes.Hidden)))
						{
							if (File.Exists(folder.FullName + @"\Project.spr"))
							{
								tvProjects.Items.Add(new treeViewItem(folder.Name, treeViewItemType.tvitFolder));
							}
						}
					}

					// The path exists but holds no valid project, so this is an info box rather
					// than an error.
					if (tvProjects.Items.Count == 0)
					{
						var msgBox = new wndMessageBox("Empty path!", "Projects path is empty: \"" + common_var.pthProjects + "\"", common_const.mbIconType.mbiInfo, common_const.mbButtonsType.mbbOK);
						msgBox.Owner = this;
						msgBox.ShowDialog();
					}
				}
				else
				{
					var msgBox = new wndMessageBox(common_var.Lang.Str(common_const.phNotFoundHe), "Path to projects not found: \"" + common_var.pthProjects + "\"", common_const.mbIconType.mbiError, common_const.mbButtonsType.mbbOK);
					msgBox.Owner = this;
					msgBox.ShowDialog();
				}
			}
			catch (Exception e)
			{
				// Any exception from enumerating folders, such as denied access, is shown in an
				// error box instead of escaping the Loaded handler.
				var msgBox = new wndMessageBox("Find error!", "Find projects exception: " + e.Message, common_const.mbIconType.mbiError, common_const.mbButtonsType.mbbOK);
				msgBox.Owner = this;
				msgBox.ShowDialog();
			}
		}
		//---------------------------------------------------

		private void RefreshReports()
		{
			// The report tree is visible only while a project is selected; otherwise the
			// select-project hint takes its place.
			if (tvProjects.SelectedItem != null)
			{
				lblSelectProject.Visibility = Visibility.Hidden;
				tvReports.Visibility = Visibility.Visible;
			}
			else
			{
				lblSelectProject.Visibility = Visibility.Visible;
				tvReports.Visibility = Visibility.Hidden;
			}

			// An empty project path means no project is selected. The early return leaves the old
			// list and items in place, but the tree is already hidden.
			if (@global.currentProjectPath == "")
			{
				return;
			}

			@global.currentReportsList.Clear();
			tvReports.Items.Clear();

			// The tree is rebuilt with this tagless tvitFileAdd entry first; RefreshInfo uses that
			// item type to show the create panel.
			var itemNewReport = new treeViewItem(common_var.Lang.Str(common_const.phNewReport), treeViewItemType.tvitFileAdd);
			tvReports.Items.Add(itemNewReport);

			// If the project folder exists but has no Reports folder, only the new-report entry
			// appears. A missing project folder raises an error box instead.
			if ((new DirectoryInfo(@global.currentProjectPath)).Exists)
			{
				var pathOfReports = new DirectoryInfo(@global.currentReportsPath);
				if (pathOfReports.Exists)
				{
					// Each *.rin file becomes a report named by the file name without extension
					// and carrying the file's creation time. The same object goes into the shared
					// list and into the item's tag, so selecting the item returns that instance.
					// Example: Reports\Sales.rin yields a report and item named Sales.
					foreach (var fileOfReport in pathOfReports.GetFiles("*.rin"))
					{
						var reportName = Path.GetFileNameWithoutExtension(fileOfReport.Name);
						var report = new report(@global.currentProjectName, reportName);
						report.CreationTime = fileOfReport.CreationTime;
						@global.currentReportsList.Add(report);

						var newItem = new treeViewItem(reportName, treeViewItemType.tvitFile);
						tvReports.Items.Add(newItem);
						newItem.tag = report;
					}
				}
			}
			else
			{
				var msgBox = new wndMessageBox(common_var.Lang.Str(common_const.phNotFoundShe), common_var.Lang.Str(common_const.phProjectFolderNotFound), common_const.mbIconType.mbiError, common_const.mbButtonsType.mbbOK);
				msgBox.Owner = this;
				msgBox.ShowDialog();
			}
		}
		//---------------------------------------------------

		private void RefreshInfo()
		{
			if (tvReports.SelectedItem != null)
			{
				treeViewItem selItem = (treeViewItem)tvReports.SelectedItem;
				lblReportName.Text = selItem.name;

				// Only file items carry a report in tag. The new-report entry has none, so the
				// cast yields null and the item type below picks the panel.
				report currRep = selItem.tag as report;
				if (currRep != null)
				{
					lblReportCreationContext.Content = currRep.CreationTime.ToString();

					// The label defaults to "---" and keeps it when the file is missing.
					lblReportVersionContext.Content = "---";
					var filename = @global.currentReportsPath + currRep.ReportName + ".rin";
					if (File.Exists(filename))
					{
						BinaryReader reader = null;
						try
						{
							// The header is read in order: a leading string that is discarded, the
							// version shown in the panel, then a 32-bit integer. Any exception,
							// such as a truncated file, resets the label in the catch.
							reader = new BinaryReader(File.OpenRead(filename));
							common_var.ReadStr(ref reader);
							var version = common_var.LoadVersion(ref reader);
							var reportVersion = reader.ReadInt32();
							lblReportVersionContext.Content = version;
						}
						catch
						{
							lblReportVersionContext.Content = "---";
						}
						finally
						{
							// reader stays null when File.OpenRead throws, hence the
							// null-conditional Close. finally closes the stream whether or not
							// reading succeeded.
							reader?.Close();
						}
					}

					spEditReport.Visibility = Visibility.Visible;
					spNewReport.Visibility = Visibility.Hidden;
				}
				else if (selItem.itemType == treeViewItemType.tvitFileAdd)
				{
					spEditReport.Visibility = Visibility.Hidden;
					spNewReport.Visibility = Visibility.Visible;
				}
				else
				{
					// An item that is neither a report nor the new-report entry hides the create
					// panel but leaves the edit panel as it was.
					spNewReport.Visibility = Visibility.Hidden;
				}

				lblReportName.Visibility = Visibility.Visible;
			}
			else
			{
				lblReportName.Visibility = Visibility.Hidden;
				spNewReport.Visibility = Visibility.Hidden;
				spEditReport.Visibility = Visibility.Hidden;
			}
		}
		//---------------------------------------------------

		private void tvProjects_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			treeViewItem selTVI = tvProjects.SelectedItem as treeViewItem;
			if (selTVI != null)
			{
				@global.currentProjectName = selTVI.name.Trim();
				// Paths end in a backslash so file names can be appended directly, and pthProjects
				// is joined without a separator, so it must end in one. Example: project "Demo"
				// gives pthProjects + "Demo\" and pthProjects + "Demo\Reports\".
				@global.currentProjectPath = common_var.pthProjects + @global.currentProjectName + @"\";
				@global.currentReportsPath = @global.currentProjectPath + @"Reports\";
			}
			else
			{
				// Empty strings make RefreshReports return early and keep the tree hidden.
				@global.currentProjectName = "";
				@global.currentProjectPath = "";
				@global.currentReportsPath = "";
			}
			// The version is reloaded on every selection change, including to none; the
			// double-click handler checks it before opening the editor.
			common_var.LoadProjectVersion(@global.currentProjectName);
			// The previous project's report is dropped. RefreshReports runs before RefreshInfo so
			// the panel reflects the rebuilt tree, which has no selection.
			@global.currentReport = null;
			RefreshReports();
			RefreshInfo();
		}
		//---------------------------------------------------

		private void tvReports_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (tvReports.SelectedItem != null)
			{
				// The new-report entry has no tag and an empty selection has no item, so both
				// cases leave no current report, and double-click then does nothing.
				report rep = ((treeViewItem)tvReports.SelectedItem).tag as report; ;
				if (rep != null)
				{
					@global.currentReport = rep;
				}
				else
				{
					@global.currentReport = null;
				}
			}
			else
			{
				@global.currentReport = null;
			}

			RefreshInfo();
		}
		//---------------------------------------------------

		private void tvReports_ItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A null current report covers double-clicks on the new-report entry and on empty
			// space.
			if (@global.currentReport == null)
			{
				return;
			}

			// A project whose loaded version is below 2209003 gets an info box and cannot be
			// opened for editing here.
			if (common_var.currentProjectVersion < 2209003)
			{
				var msgBox = new wndMessageBox(common_var.Lang.Str(common_const.phProjectNeedsUpdated), common_var.Lang.Str(common_const.phProject) + " \"" + @global.currentProjectName + "\" " + common_var.Lang.Str(common_const.phCreatedInOldVersion), common_const.mbIconType.mbiInfo, common_const.mbButtonsType.mbbOK);
				msgBox.Owner = this;
				msgBox.ShowDialog();
				return;
			}

			if ((tvReports.SelectedItem != null) && (tvReports.SelectedItem is treeViewItem))
			{
				// No arguments reach the editor; the current report and the project paths sit in
				// the shared global fields. The editor is modeless with this window as owner, and
				// this window is hidden.
				var wnd = new wndEditor();
				wnd.Owner = this;
				wnd.Show();
				this.Hide();
			}
		}
		//---------------------------------------------------

		private void btnCreate_Click(object sender, RoutedEventArgs e)
		{
			// The name is trimmed first, so a name made only of spaces counts as empty.
			string reportName = tbNewReportName.Text.Trim();
			if (reportName == "")
			{
				var msgBox = new wndMessageBox(common_var.Lang.Str(common_const.phEnterAName), common_var.Lang.Str(common_const.phFirstEnterReportName), common_const.mbIconType.mbiInfo, common_const.mbButtonsType.mbbOK);
				msgBox.Owner = this;
				msgBox.ShowDialog();
				tbNewReportName.Focus();
				return;
			}

			// Any nonzero result from FindReportByName is treated as an existing report with this
			// name in the current project.
			if (common_var.FindReportByName(@global.currentProjectName, reportName) != 0)
			{
				var msgBox = new wndMessageBox(common_var.Lang.Str(common_const.phAlreadyExists), common_var.Lang.Str(common_const.phReportAlreadyExists) + ".", common_const.mbIconType.mbiInfo, common_const.mbButtonsType.mbbOK);
				msgBox.Owner = this;
				msgBox.ShowDialog();
				tbNewReportName.Focus();
				return;
			}

			// The project folder must already exist. The Reports subfolder is created on demand,
			// and an IOException while creating it ends the create with an error box.
			var pathOfProject = new DirectoryInfo(@global.currentProjectPath);
			if (!pathOfProject.Exists)
			{
				var msgBox = new wndMessageBox(common_var.Lang.Str(common_const.phNotFoundShe), common_var.Lang.Str(common_const.phProjectFolderNotFound), common_const.mbIconType.mbiError, common_const.mbButtonsType.mbbOK);
				msgBox.Owner = this;
				msgBox.ShowDialog();
				return;
			}

			if (!(new DirectoryInfo(@global.currentReportsPath).Exists))
			{
				try
				{
					pathOfProject.CreateSubdirectory("Reports");
				}
				catch (IOException ex)
				{
					var msgBox = new wndMessageBox(common_var.Lang.Str(common_const.phError) + "!", common_var.Lang.Str(common_const.phFailedCreateReportsDirectory) + ". " + ex.Message, common_const.mbIconType.mbiError, common_const.mbButtonsType.mbbOK);
					msgBox.Owner = this;
					msgBox.ShowDialog();
					return;
				}
			}

			var rep = new report(@global.currentProjectName, reportName);
			// Save runs before RefreshReports, so the rebuilt tree lists the new file. The object
			// is then also appended to the shared list and made current before the editor opens.
			rep.Save();
			RefreshReports();
			@global.currentReportsList.Add(rep);
			@global.currentReport = rep;

			var wnd = new wndEditor();
			wnd.Owner = this;
			wnd.Show();
			this.Hide();
		}

		//---------------------------------------------------

		private void btnDeleteReport_Click(object sender, RoutedEventArgs e)
		{
			var msgBox = new wndMessageBox(common_var.Lang.Str(common_const.phDelete) + "?", common_var.Lang.Str(common_const.phWantDeleteReport) + " \"" + @global.currentReport.ReportName + "\"?", common_const.mbIconType.mbiQuestion, common_const.mbButtonsType.mbbOKCancel);
			msgBox.Owner = this;
			// PointToScreen gives the button's bottom-left corner in screen coordinates.
			// coordByDpi converts it for this window, shifted 8 left and 4 down, so the
			// confirmation opens just under the button.
			var btnPoint = btnDeleteReport.PointToScreen(new System.Windows.Point(0, btnDeleteReport.ActualHeight));
			msgBox.setCoord(@global.coordByDpi(this, btnPoint.X - 8, btnPoint.Y + 4));
			msgBox.ShowDialog();
			// Any result other than mbrOK leaves the report untouched.
			if (msgBox.result == mbResultType.mbrOK)
			{
				if (@global.currentReport == null)
				{
					return;
				}

				// Delete is called on the report, which is then taken out of the shared list. The
				// selected tree item, which is that report's entry, is also removed.
				@global.currentReport.Delete();
				@global.currentReportsList.Remove(@global.currentReport);
				@global.currentReport = null;
				if (tvReports.SelectedItem != null)
				{
					tvReports.Items.Remove(tvReports.SelectedItem);
				}
			}
		}
		//---------------------------------------------------

		private void btnEditReport_Click(object sender, RoutedEventArgs e)
		{
			// Reuses the double-click path; the null event args are never read there.
			tvReports_ItemMouseDoubleClick(sender, null);
		}
		//---------------------------------------------------

		private void btnRenameReport_Click(object sender, RoutedEventArgs e)
		{
			// The input box starts with the displayed name and is placed under the rename button,
			// as the delete confirmation is.
			wndInputBox wndRename = new wndInputBox(common_var.Lang.Str(common_const.phEnterValue), common_var.Lang.Str(common_const.phEnterNewName), lblReportName.Text);
			wndRename.Owner = this;
			var btnPoint = btnRenameReport.PointToScreen(new System.Windows.Point(0, btnRenameReport.ActualHeight));
			wndRename.setCoord(@global.coordByDpi(this, btnPoint.X - 8, btnPoint.Y + 4));
			wndRename.ShowDialog();
			// Nothing changes unless the user applies a value that differs from the current name.
			if (wndRename.result == wndInputBox.ibResultType.ibrApply && @global.currentReport.ReportName != wndRename.value)
			{
				// Zero counts as success. Rename runs only if Load returned zero, and a nonzero
				// result from either call leaves the label and tree with the old name.
				if (@global.currentReport.Load() != 0 || @global.currentReport.Rename(wndRename.value) != 0)
				{
					return;
				}
				lblReportName.Text = @global.currentReport.ReportName;
				if (tvReports.SelectedItem != null)
				{
					treeViewItem treeItem = (treeViewItem)tvReports.SelectedItem;
					treeItem.name = wndRename.value;
					// The change to "name" is raised after setting it, so listeners of that
					// property see the new value without the tree being rebuilt.
					treeItem.OnPropertyChanged("name");
				}
			}
		}
		//---------------------------------------------------
	}
}
