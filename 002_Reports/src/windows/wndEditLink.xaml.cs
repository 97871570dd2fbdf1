/*
 * A WPF dialog edits an existing link between a project variable and a report variable. The
 * constructor localizes the labels and keeps the link. Window_Loaded shows the link's project
 * variable and link type and preselects its report variable. The project variable can be changed
 * through a selection dialog. btnChange_Click validates both choices, writes them into the same
 * link object, asks the designer to refresh its dictionary and closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ssclib;

namespace Reports
{
    /// <summary>
    /// Логика взаимодействия для wndEditLink.xaml
    /// </summary>
    public partial class wndEditLink : Window
    {
        public wndEditLink(ssclib.link lnk)
        {
            InitializeComponent();
            RefreshLanguage();
            editLink = lnk;
        }

        ssclib.variable selectVar;
        ssclib.link editLink;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            global.fillProcTypeComboBox(ref cmbReportVar);

            // The link's ProjectVar is used when it is set; otherwise the variable is resolved
            // through getProjectVar. If that fails, the box stays empty and selectVar stays null,
            // which btnChange_Click rejects.
            if (editLink.ProjectVar != null) 
            {
                tbProjectVar.Text = editLink.ProjectVar.Name;
                selectVar = editLink.ProjectVar;
            }
            else 
            {
                selectVar = editLink.getProjectVar();
                tbProjectVar.Text = (selectVar != null) ? selectVar.Name : "";
            }
            // Index 1 is the dynamic item in the order that RefreshLanguage adds them.
            cmbLinkType.SelectedIndex = (editLink.IsDynamic) ? 1 : 0;
            RefreshReportVariables();
        }

        private void RefreshLanguage()
        {
            this.Title = common_var.Lang.Str(common_const.phEditLink);

            lblProjectVar.Content = common_var.Lang.Str(common_const.phProjectVariable) + ":";
            lblReportVar.Content = common_var.Lang.Str(common_const.phReportVariable) + ":";
            lblLinkType.Content = common_var.Lang.Str(common_const.phLinkType) + ":";

            btnChange.Content = common_var.Lang.StrUpper(common_const.phApply);

            cmbLinkType.Items.Clear();
            cmbLinkType.Items.Add(common_var.Lang.StrLower(common_const.phNormal));
            cmbLinkType.Items.Add(common_var.Lang.StrLower(common_const.phDynamic));

            lblLinkTypeHint.ToolTip = common_var.Lang.Str(common_const.phLinkTypeVarHint);
        }
	
        /// <summary>
        /// The placeholder is at index 0. The variable whose name equals the link's ReportVarName
        /// is selected at i+1, so a match at dictionary index 2 selects combo index 3. With no
        /// match the placeholder stays selected, and with duplicate names the last match wins.
        /// </summary>
        private void RefreshReportVariables()
        {
            int selected = 0;
            cmbReportVar.Items.Clear();
            cmbReportVar.Items.Add(common_var.Lang.Str(common_const.phNotSelected));
            for (int i = 0; i < global.currentReport.Report.Dictionary.Variables.Count; i++)
            {
                string varName = global.currentReport.Report.Dictionary.Variables[i].Name;
                cmbReportVar.Items.Add(varName);
                if (editLink != null && editLink.ReportVarName == varName) selected = i + 1;
            }
            cmbReportVar.SelectedIndex = selected;
        }

        /// <summary>
        /// selectVar is replaced only when the selection dialog returns a variable, so cancelling
        /// keeps the previous choice.
        /// </summary>
        private void btnProjectVar_Click(object sender, RoutedEventArgs e)
        {
            wndSelectVar wsel = new wndSelectVar();
            wsel.Owner = this;
            wsel.ShowDialog();
            if (wsel.selectedVar != null)
            {
                selectVar = wsel.selectedVar;
                tbProjectVar.Text = selectVar.Name;
            }

        }

        /// <summary>
        /// Both a project variable and a real report variable, meaning an index above the
        /// placeholder, are required before anything is written.
        /// </summary>
        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            if (selectVar == null)
            {
                wndMessageBox msg = new wndMessageBox(common_var.Lang.Str(common_const.phSelectVariable), common_var.Lang.Str(common_const.phSelectProjectVariable), common_const.mbIconType.mbiQuestion, common_const.mbButtonsType.mbbOK);
                msg.Owner = this;
                msg.ShowDialog();
                btnProjectVar.Focus();
                return;
            }

            if (cmbReportVar.SelectedIndex <= 0)
            {
                wndMessageBox msg = new wndMessageBox(common_var.Lang.Str(common_const.phSelectVariable), common_var.Lang.Str(common_const.phSelectReportVariable), common_const.mbIconType.mbiQuestion, common_const.mbButtonsType.mbbOK);
                msg.Owner = this;
                msg.ShowDialog();
                cmbReportVar.Focus();
                return;
            }
            if (editLink == null) return;

            // Both the ID and the object reference are updated so they stay consistent. The report
            // name comes from the combo's displayed text, which is the selected item's name.
            editLink.ProjectVarID = selectVar.ID;
            editLink.ProjectVar = selectVar;
            editLink.ReportVarName = cmbReportVar.Text;
            editLink.IsDynamic = (cmbLinkType.SelectedIndex == 1);
            global.currentDesigner.InvokeRefreshDictionary();

            this.Close();
        }

        
    }
}
