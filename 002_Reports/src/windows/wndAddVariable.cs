/*
 * A WPF dialog either creates a report variable from a given project variable or links that
 * project variable to a report variable already in the dictionary. The varActionType passed to the
 * constructor decides which. The constructor localizes the labels and stores the variable and
 * mode. Window_Loaded then defaults the link type, builds the layout for the mode and places the
 * window if setCoord was called first. The button routes to doAddClick or doLinkClick, which
 * validate the input, report problems in message boxes and close the window once a variable or
 * link is stored.
 */
using System;
using System.Collections.Generic;
using ssclib;
using System.Windows;
using System.Windows.Controls;

namespace Reports
{
    /// <summary>
    /// Логика взаимодействия для wndAddVariable.xaml
    /// </summary>
    public partial class wndAddVariable : Window
    {
        /// <summary>
        /// currentVariable is read only later, in Window_Loaded and the click handlers, so it must
        /// be non-null by then, because RefreshType reads its Name without a check.
        /// </summary>
        public wndAddVariable(ssclib.variable var, varActionType type)
        {
            InitializeComponent();
            RefreshLanguage();
            currentVariable = var;
            actionType = type;
        }

        ssclib.variable currentVariable = null;
        /// <summary>
        /// vatAddVar makes a new report variable, while vatLinkVar binds currentVariable to an
        /// existing report variable.
        /// </summary>
        public enum varActionType { vatAddVar, vatLinkVar};
        varActionType actionType = varActionType.vatAddVar;

        /// <summary>
        /// needSetCoord stays false unless setCoord runs, and the other fields are read only by
        /// RefreshCoord; minLeft, minTop and h bound the area the window is kept inside.
        /// </summary>
        private bool needSetCoord = false;
        private int setLeft, setTop;
        private double minLeft, minTop, h = 0;

        /// <summary>
        /// Must be called before the window loads, since RefreshCoord runs once from Window_Loaded.
        /// left and top are the wanted centre, rounded to whole pixels, so 100.6 becomes 101.
        /// </summary>
        public void setCoord(double left, double top, double minLeft, double minTop, double h)
        {
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            needSetCoord = true;
            this.minLeft = minLeft;
            this.minTop = minTop;
            this.h = h;
            setLeft = (int)Math.Round(left);
            setTop = (int)Math.Round(top);
        }

        /// <summary>
        /// cmbLinkType gets two items in a fixed order, normal then dynamic, and both click
        /// handlers treat index 1 as dynamic.
        /// </summary>
        private void RefreshLanguage()
        {
            this.Title = common_var.Lang.Str(common_const.phAddVariable);

            lblSetName.Content = common_var.Lang.Str(common_const.phAssignName) + ":";
            lblLinkTo.Content = common_var.Lang.Str(common_const.phLinkTo) + ":";
            lblLinkType.Content = common_var.Lang.Str(common_const.phLinkType) + ":";

            btnAdd.Content = common_var.Lang.Str(common_const.phAdd).ToUpper();

            lblLinkToHint.ToolTip = common_var.Lang.Str(common_const.phVariableToBindHint);
            lblLinkTypeHint.ToolTip = common_var.Lang.Str(common_const.phLinkTypeVarHint);

            cmbLinkType.Items.Clear();
            cmbLinkType.Items.Add(common_var.Lang.StrLower(common_const.phNormal));
            cmbLinkType.Items.Add(common_var.Lang.StrLower(common_const.phDynamic));
        }

        /// <summary>
        /// Add mode hides the link-to panel and prefills the name with the project variable's name.
        /// Link mode hides the name panel and loads the report variables into cmbLinkTo.
        /// </summary>
        private void RefreshType()
        {
            if (actionType == varActionType.vatAddVar)
            {
                dpLinkTo.Visibility = Visibility.Collapsed;
                btnAdd.Content = common_var.Lang.StrUpper(common_const.phAdd);
                tbSetName.Text = currentVariable.Name;
                this.Title = common_var.Lang.Str(common_const.phAddVariable);
            }
            else
            {
                spSetName.Visibility = Visibility.Collapsed;
                btnAdd.Content = common_var.Lang.StrUpper(common_const.phLink);
                tbSetName.Text = currentVariable.Name;
                this.Title = common_var.Lang.Str(common_const.phBindToVariable);
                RefreshVariables();
            }
        }

        /// <summary>
        /// Index 0 is the not-selected placeholder, so dictionary variable i sits at combo index
        /// i+1. doLinkClick rejects any index below 1.
        /// </summary>
        private void RefreshVariables()
        {
            cmbLinkTo.Items.Clear();
            cmbLinkTo.Items.Add(common_var.Lang.Str(common_const.phNotSelected));
            for (int i = 0; i < global.currentReport.Report.Dictionary.Variables.Count; i++)
            {
                string varName = global.currentReport.Report.Dictionary.Variables[i].Name;
                cmbLinkTo.Items.Add(varName);
            }
            cmbLinkTo.SelectedIndex = 0;
        }

        /// <summary>
        /// The name is trimmed before every check. A blank name prompts the user and refocuses the
        /// box. A name that FindVariableByName already finds is refused. The window stays open if
        /// AddReportVariable returns null.
        /// </summary>
        private void doAddClick()
        {
            if (tbSetName.Text.Trim() == "")
            {
                wndMessageBox msg = new wndMessageBox(common_var.Lang.Str(common_const.phPleaseEnterName), common_var.Lang.Str(common_const.phNeedEnterVarName), common_const.mbIconType.mbiQuestion, common_const.mbButtonsType.mbbOK);
                msg.Owner = this;
                msg.ShowDialog();
                tbSetName.Focus();
                return;
            }

            if (global.currentReport.FindVariableByName(tbSetName.Text.Trim()) == null)
            {
                bool dyn = (cmbLinkType.SelectedIndex == 1);
                if (global.AddReportVariable(currentVariable, tbSetName.Text.Trim(), dyn, true) != null) this.Close();
            }
            else
            {
                wndMessageBox msg = new wndMessageBox(common_var.Lang.Str(common_const.phAlreadyExists), common_var.Lang.Str(common_const.phVariableSameNameHint), common_const.mbIconType.mbiQuestion, common_const.mbButtonsType.mbbOK);
                msg.Owner = this;
                msg.ShowDialog();
            }
        }

        /// <summary>
        /// The report variable name is the text of the selected combo item.
        /// </summary>
        private void doLinkClick()
        {
            if (cmbLinkTo.SelectedIndex < 1)
            {
                wndMessageBox msg = new wndMessageBox(common_var.Lang.Str(common_const.phSelectVariable), common_var.Lang.Str(common_const.phNeedToSelectVariable), common_const.mbIconType.mbiQuestion, common_const.mbButtonsType.mbbOK);
                msg.Owner = this;
                msg.ShowDialog();
                cmbLinkTo.Focus();
                return;
            }

            bool dyn = (cmbLinkType.SelectedIndex == 1);
            string reportVarName = "";
            if(cmbLinkTo.SelectedItem != null) reportVarName = cmbLinkTo.SelectedItem.ToString();

            // A dynamic link needs a double-typed report variable. If the name isn't found, the
            // type check is skipped.
            if (dyn)
            {
                var var = global.currentReport.FindVariableByName(reportVarName);
                if (var != null && var.Type != typeof(double))
                {
                    wndMessageBox msg = new wndMessageBox(common_var.Lang.Str(common_const.phInvalidDataType), common_var.Lang.Str(common_const.phDynamicVarTypeHint), common_const.mbIconType.mbiQuestion, common_const.mbButtonsType.mbbOK);
                    msg.Owner = this;
                    msg.ShowDialog();
                    return;
                }
            }

            // When a link already exists for this report variable, the user is asked whether to
            // replace it. Confirming overwrites that link's project variable, name and link type
            // in place instead of adding a second link.
            link alreadyAddedLink = global.currentReport.FindLinkByReportVarName(reportVarName);
            if (alreadyAddedLink != null)
            {
                variable alreadyAddProjectVar = alreadyAddedLink.getProjectVar();
                // If the existing link's project variable can't be resolved, the method returns
                // with no message and the window stays open.
                if (alreadyAddProjectVar == null) return;
                wndMessageBox msg = new wndMessageBox(common_var.Lang.Str(common_const.phWantReplaceLink), common_var.Lang.Str(common_const.phVarAlreadyAssociated) + " \"" +
                                                           alreadyAddProjectVar.Name + "\". " + common_var.Lang.Str(common_const.phReplaceLinkNewOne), common_const.mbIconType.mbiQuestion, common_const.mbButtonsType.mbbYesNo);
                msg.Owner = this;
                msg.ShowDialog();
                // Answering no leaves the window open so another report variable can be chosen.
                if (msg.result == mbResultType.mbrYes)
                {
                    alreadyAddedLink.ProjectVarID = currentVariable.ID;
                    alreadyAddedLink.ProjectVar = currentVariable;
                    alreadyAddedLink.ReportVarName = reportVarName;
                    alreadyAddedLink.IsDynamic = dyn;
                    this.Close();
                }
            }
            else
            {
                global.currentReport.AddLink(currentVariable, reportVarName, dyn);
                this.Close();
            }
            
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (actionType == varActionType.vatAddVar) doAddClick();
            else doLinkClick();
        }

        /// <summary>
        /// Centres the window on the stored point using ActualWidth and ActualHeight, which hold
        /// real sizes only after layout; that is why this runs from Window_Loaded. Left and top are
        /// clamped to their minimums, then the window is lifted if its bottom passes minTop + h.
        /// For example, with setTop 500, height 200, minTop 0 and h 550, newTop is 400 and the
        /// bottom would be 600, so newTop becomes 350. The bottom limit is applied last, so it wins
        /// over minTop.
        /// </summary>
        private void RefreshCoord()
        {
            if (!needSetCoord) return;
            double newLeft = setLeft - this.ActualWidth/2;
            double newTop = setTop - this.ActualHeight / 2;
            if (newLeft < minLeft) newLeft = minLeft;
            if (newTop < minTop) newTop = minTop;
            if (newTop + this.ActualHeight > minTop + h)
            {
                newTop = minTop + h - this.ActualHeight;
            }
            this.Left = newLeft;
            this.Top = newTop;
        }
       
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Defaults the link type to normal when nothing is chosen, so the add and link
            // handlers see index 0 rather than -1.
            if (cmbLinkType.SelectedIndex < 0) cmbLinkType.SelectedIndex = 0;
            RefreshType();
            RefreshCoord();
        }
      
    }
}
