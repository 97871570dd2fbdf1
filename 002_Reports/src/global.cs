/*
 * Keeps the shared state of the open project, report and designer, and the helpers that act on it.
 * refreshVariables reads the project's variables file into a folder tree and into
 * common_var.currentVariablesList. refreshMessageGroups puts fixed base groups and then the
 * project's message groups into a tree, and FindMsgGroupById turns a group id back into its name
 * by scanning the same file. AddReportVariable and AddSourceColumn add fields to currentReport's
 * Stimulsoft dictionary and record a link back to the source variable, so currentReport and
 * currentDesigner must be set first.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;

using ssclib;
using Stimulsoft.Client.Designer;
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;
namespace Reports
{
    /// <summary>
    /// All members are static, so this state is one copy shared by every window of the process.
    /// </summary>
    public static class global
    {
        public static StiDesignerControl currentDesigner                    = null;
        public static string       currentProjectName                       = "";
        /// <summary>
        /// Project files are found by appending a bare file name such as Messages.smgr, so the
        /// trailing slash is required.
        /// </summary>
        public static string       currentProjectPath                       = "";                // With a slash at the end
        public static string       currentReportsPath                       = "";                // With a slash at the end, relative path to stimulsoft report file
        public static string       lastSourceName;
        /// <summary>
        /// When null, AddSourceColumn and AddReportVariable return null without changing anything,
        /// and procServerResponse skips report data.
        /// </summary>
        public static report       currentReport;
        public static List<report> currentReportsList;

        /// <summary>
        /// Pairs a display text with a processing type code; because ToString returns Text, the
        /// combo box shows the text while the code stays with the selected item.
        /// </summary>
        public class comboProcData
        {
            public string Text;
            public byte ProcessingType;

            public comboProcData(string AText, byte AProcessingType)
            {
                Text = AText;
                ProcessingType = AProcessingType;
            }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// Adds a column named ASetName to both the source's DataTable and its Stimulsoft data
        /// source, then links it to AVariable with the given processing settings. Returns the new
        /// column, or null with nothing changed when no report is open or the source has no
        /// Stimulsoft data source.
        /// </summary>
        public static StiDataColumn AddSourceColumn(ref source ASource, variable AVariable, string ASetName, Byte AProcessingType, Int32 APeriod, Byte AArgument, Boolean ADynamic)
        {
            if (currentReport == null)
            {
                return null;
            }

            // The column type is picked in stages, each later rule overriding the earlier ones:
            // the variable's own type, Double if dynamic, then the argument, then the processing
            // type on periodic sources. Example: dynamic, argument 2, periodic, type 9 gives
            // Double, then UInt32, then TimeSpan.
            Type vclType = AVariable.GetCType(true);
            if (ADynamic)
            {
                vclType = typeof(Double);
            };
            // Argument 1 yields DateTime and 2 yields UInt32 even for dynamic links; any other
            // value keeps the type chosen so far.
            switch (AArgument)
            {
                case common_const.ART_TIMESTAMP:
                    vclType = typeof(DateTime);
                    break;
                case common_const.ART_QUALITY:
                    vclType = typeof(UInt32);
                    break;
            };
            // Periodic?
            if (ASource.Periodic == common_const.ST_PERIODIC)
            {
                // Only for sources with Periodic equal to 1; the codes match fillProcTypeComboBox,
                // where 11 and 12 are the on and off counts and 9 and 10 the on and off times.
                // Non-periodic sources keep the earlier type for these codes.
                switch (AProcessingType)
                {
                    // If count, then Int32
                    case common_const.ST_COUNT_ON:
                    case common_const.ST_COUNT_OFF:
                        vclType = typeof(Int32);
                        break;
                    // OnTime или OffTime?
                    case common_const.ST_TIME_ON:
                    case common_const.ST_TIME_OFF:
                        vclType = typeof(TimeSpan);
                        break;
                }
            };

            StiDataColumn vclColumn = new StiDataColumn(ASetName, vclType);
            // When a data source exists, currentDesigner is used below without a check, so it must
            // be set.
            StiDataSource vclSource = ASource.GetStiDataSource();
            if (vclSource != null)
            {
                // The DataTable column takes the Stimulsoft column's name and type, so the table
                // and the dictionary stay in step; both are added together.
                var vclNewColumn = new DataColumn(vclColumn.Name, vclColumn.Type);
                ASource.SourceTable.Columns.Add(vclNewColumn);
                vclSource.Columns.Add(vclColumn);
                // AddLink returns the link record, which then receives the processing type, period
                // and argument that belong to this column.
                link vclLink = ASource.AddLink(AVariable, ASetName, ADynamic);
                vclLink.ProcessingType = AProcessingType;
                vclLink.Period = APeriod;
                vclLink.Argument = AArgument;
                // View
                currentDesigner.InvokeRefreshDictionary();
                return vclColumn;
            }
            else
            {
                return null;
            };
        }

        /// <summary>
        /// Adds a Stimulsoft variable named ASetName, typed from FromVar, to the current report's
        /// dictionary and links it to FromVar. ARefresh false leaves the designer dictionary
        /// unrefreshed, so many variables can be added and refreshed once. Any exception while
        /// adding or linking gives null, as does having no report open.
        /// </summary>
        public static StiVariable AddReportVariable(variable FromVar, string ASetName, bool ADynamic = false, bool ARefresh = true)
        {
            if (currentReport == null)
            {
                return null;
            }

            Boolean     vclVFA  = true;
            // Only string and DateTime survive; every other type, such as Int32 or Boolean,
            // becomes Double, and ADynamic forces Double even for a string.
            Type        vclType = FromVar.GetCType(ADynamic);
            if (vclType != typeof(string) && vclType != typeof(DateTime))
            {
                vclType = typeof(Double);
                vclVFA  = true;
            };
            if (ADynamic)
            {
                vclType = typeof(Double);
                vclVFA  = true;
            };

            StiVariable vclVar    = new StiVariable(ASetName, vclType);
            vclVar.AllowUseAsSqlParameter = vclVFA;
            vclVar.Description            = FromVar.Description;

            try
            {
                currentReport.Report.Dictionary.Variables.Add(vclVar);
                if (ARefresh)
                {
                    currentDesigner.InvokeRefreshDictionary();
                }
                currentReport.AddLink(FromVar, vclVar.Name, ADynamic);
                return vclVar;
            }
            catch (Exception)
            {
            };
            return null;
        }

        /// <summary>
        /// Fills the combo with every processing choice as comboProcData, in display order rather
        /// than code order. The codes are the ones AddSourceColumn tests, such as 9 to 12 for on
        /// and off times and counts; 13 is the difference with the exact text and 14 the plain
        /// difference.
        /// </summary>
        public static void fillProcTypeComboBox(ref ComboBox combo)
        {
            combo.Items.Clear();
            comboProcData vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phLastValue), common_const.ST_LAST);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phFirstValue), common_const.ST_FIRST);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phMinimum), common_const.ST_MIN);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phMaximum), common_const.ST_MAX);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phAverage), common_const.ST_AVERAGE);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phIntegral), common_const.ST_INTEGRAL);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phInterpolation), common_const.ST_INTERPOLATION);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phExact), common_const.ST_NOW);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phOnCount), common_const.ST_COUNT_ON);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phOffCount), common_const.ST_COUNT_OFF);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phOnTime), common_const.ST_TIME_ON);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phOffTime), common_const.ST_TIME_OFF);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phDifference) + " (" + common_var.Lang.StrLower(common_const.phExact) + ")", common_const.ST_DIFFERENCE_EXACT);
            combo.Items.Add(vclProcData);
            vclProcData = new comboProcData(common_var.Lang.StrLower(common_const.phDifference), common_const.ST_DIFFERENCE);
            combo.Items.Add(vclProcData);
            // Clearing the items empties the selection, so this selects the first entry, last
            // value with code 2.
            if (combo.SelectedIndex < 0)
            {
                combo.SelectedIndex = 0;
            };
        }

        /// <summary>
        /// Reads one variable group recursively: an Int32 count of variables, each as a name, an
        /// Int64 id and the data read by variable.Load, then an Int32 count of subfolders, each as
        /// a name followed by its own group. Each variable becomes a tree node and is also added to
        /// common_var.currentVariablesList, so the list holds variables of every depth.
        /// </summary>
        static void LoadGroup(ref treeViewItem ANode, ref BinaryReader AReader)
        {
            Int32 vclSize = AReader.ReadInt32();
            for (Int32 i = 0; i < vclSize; i++)
            {
                String    vclName  = common_var.ReadStr(ref AReader);
                Int64     vclId    = AReader.ReadInt64();

                variable  vclVar   = new variable(vclName, vclId);
                
                // Load must consume exactly this variable's bytes, because the next name is read
                // straight after it.
                vclVar.Load(ref AReader);

                treeViewItemType vclType = treeViewItemType.tvitTag;
                // A nonzero archiving type picks the archiving icon for the node.
                if (vclVar.ArchivingType != 0)
                {
                    vclType = treeViewItemType.tvitTagArchiving;
                };

                treeViewItem vclNode = new treeViewItem(vclName, vclType);
                vclNode.tag = vclVar;
                vclNode.hint = vclVar.Description;

                ANode.items.Add(vclNode);
                common_var.currentVariablesList.Add(vclVar);
            }

            // Folders are inserted from index 0 upward, ahead of the variables already added but
            // in file order. Example: nodes v1, v2 plus folders A, B give A, B, v1, v2.
            Int32 vclInsertIndex = 0;
            Int32 vclFolderCount = AReader.ReadInt32();
            for (Int32 i = 0; i < vclFolderCount; i++)
            {
                treeViewItem vclNode = new treeViewItem(common_var.ReadStr(ref AReader), treeViewItemType.tvitFolder);
                ANode.items.Insert(vclInsertIndex, vclNode);
                vclInsertIndex++;
                LoadGroup(ref vclNode, ref AReader);
            }
        }

        /// <summary>
        /// Reads a message group's children recursively: an Int32 count, then each child as an
        /// Int32 id, a name, an Int32 access value kept in tag, and its own children. With a null
        /// node the subtree is still read, so the reader stays aligned, but nothing is attached to
        /// the tree.
        /// </summary>
        static void LoadMessageGroup(ref treeViewItem node, ref BinaryReader reader)
        {
            Int32 vclInsertIndex = 0;
            Int32 vclSize = reader.ReadInt32();
            for (Int32 i = 0; i < vclSize; i++)
            {
                int    vclId     = reader.ReadInt32();
                String vclName   = common_var.ReadStr(ref reader);
                int    vclAccess = reader.ReadInt32();

                treeViewItem vclGroupItem = new treeViewItem(vclName, treeViewItemType.tvitFolder);
                vclGroupItem.id           = vclId;
                vclGroupItem.tag          = vclAccess;
                if (node != null)
                {
                    node.items.Insert(vclInsertIndex, vclGroupItem);
                    vclInsertIndex++;
                };

                LoadMessageGroup(ref vclGroupItem, ref reader);
            }
        }

        /// <summary>
        /// Adds the fixed groups with reserved negative ids and tag 0; FindMsgGroupById maps the
        /// same ids back to the same phrases, so the two must change together.
        /// </summary>
        static private void createBaseMessageGroups(ItemCollection AItems)
        {
            treeViewItem vclGroup = new treeViewItem(common_var.Lang.Str(common_const.phUnconfirmed), treeViewItemType.tvitFolder);
            vclGroup.id  = common_const.MSGG_UNCONFIRMED;
            vclGroup.tag = 0;
            AItems.Add(vclGroup);
            vclGroup     = new treeViewItem(common_var.Lang.Str(common_const.phAllMessages), treeViewItemType.tvitFolder);
            vclGroup.id  = common_const.MSGG_ALL;
            vclGroup.tag = 0;
            AItems.Add(vclGroup);
            // Consolidated groups
            vclGroup = new treeViewItem(common_var.Lang.Str(common_const.phActiveMessages), treeViewItemType.tvitFolder);
            vclGroup.id = common_const.MSGG_ACTIVE;
            vclGroup.tag = 0;
            AItems.Add(vclGroup);
            vclGroup = new treeViewItem(common_var.Lang.Str(common_const.phUserActions), treeViewItemType.tvitFolder);
            vclGroup.id = common_const.MSGG_ACTIONS;
            vclGroup.tag = 0;
            AItems.Add(vclGroup);
            vclGroup = new treeViewItem(common_var.Lang.Str(common_const.phBordersViolation), treeViewItemType.tvitFolder);
            vclGroup.id = common_const.MSGG_LIMITS;
            vclGroup.tag = 0;
            AItems.Add(vclGroup);
            vclGroup = new treeViewItem(common_var.Lang.Str(common_const.phUsers), treeViewItemType.tvitFolder);
            vclGroup.id = common_const.MSGG_USERS;
            vclGroup.tag = 0;
            AItems.Add(vclGroup);
        }

        /// <summary>
        /// Rebuilds AItems as the base groups followed by the project's top-level message groups
        /// from Messages.smgr with their subgroups. Returns false after a message box when the
        /// folder or file is missing or the file cannot be opened or read; the base groups are
        /// added first, so they remain in every case.
        /// </summary>
        static public bool refreshMessageGroups(Window owner, ItemCollection AItems)
        {
            String vclFileName = currentProjectPath + "Messages.smgr";
            AItems.Clear();

            // Create base groups
            createBaseMessageGroups(AItems);

            if (Directory.Exists(currentProjectPath))
            {
                if (File.Exists(vclFileName))
                {
                    FileStream   icsInFile;
                    BinaryReader vclReader;
                    try
                    {
                        icsInFile = File.Open(vclFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                    catch (Exception Exeption_)
                    {
                        wndMessageBox vclMB = new wndMessageBox(common_var.Lang.Str(common_const.phAccessError), common_var.Lang.Str(common_const.phFailedOpenFile) + ". " + Exeption_.Message, common_const.mbIconType.mbiError, common_const.mbButtonsType.mbbOK);
                        vclMB.Owner = owner;
                        vclMB.ShowDialog();
                        return false;
                    };
                    vclReader = new BinaryReader(icsInFile);
                    // Загрузка групп сообщений
                    try
                    {
                        // The top level uses the same record layout as LoadMessageGroup: a count,
                        // then id, name, access and children for each group.
                        Int32 vclSize = vclReader.ReadInt32();
                        for (Int32 i = 0; i < vclSize; i++)
                        {
                            int vclId = vclReader.ReadInt32();
                            String vclName = common_var.ReadStr(ref vclReader);
                            Int32 vclAccess = vclReader.ReadInt32();
                            treeViewItem vclGroupItem = new treeViewItem(vclName, treeViewItemType.tvitFolder);
                            vclGroupItem.id = vclId;
                            vclGroupItem.tag = vclAccess;
                            // A group whose access value is 75 is left out together with its whole
                            // subtree; passing null to LoadMessageGroup still reads past its
                            // children, so the next sibling starts at the right offset.
                            if (((int)vclGroupItem.tag == 75))
                            {
                                vclGroupItem = null;
                            }
                            else
                            {
                                AItems.Add(vclGroupItem);
                            }
                            LoadMessageGroup(ref vclGroupItem, ref vclReader);
                        };
                        vclReader.Close();
                    }
                    catch (Exception Exeption_)
                    {
                        // Groups added before the read error stay in AItems.
                        vclReader.Close();
                        wndMessageBox vclMB = new wndMessageBox(common_var.Lang.Str(common_const.phReadError), Exeption_.Message, common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK);
                        vclMB.Owner = owner;
                        vclMB.ShowDialog();
                        return false;
                    };
                }
                else
                {
                    wndMessageBox vclMB = new wndMessageBox(common_var.Lang.Str(common_const.phNotFoundHe), common_var.Lang.Str(common_const.phFileNotFound) + ": " + vclFileName, common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK);
                    vclMB.Owner = owner;
                    vclMB.ShowDialog();
                    return false;
                }
            }
            else
            {
                wndMessageBox vclMB = new wndMessageBox(common_var.Lang.Str(common_const.phNotFoundShe), common_var.Lang.Str(common_const.phProjectFolderNotFound), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK);
                vclMB.Owner = owner;
                vclMB.ShowDialog();
                return false;
            };
            return true;
        }

        /// <summary>
        /// Depth-first search of one group's children for the id, using LoadMessageGroup's layout.
        /// A miss consumes the whole subtree and leaves the reader at the next sibling; a hit
        /// returns at once with the reader mid-file, and every caller stops reading there. Returns
        /// an empty string when not found.
        /// </summary>
        private static String FindInMsgGroup(long id, ref BinaryReader reader)
        {
            Int32 vclSize = reader.ReadInt32();
            for (Int32 i = 0; i < vclSize; i++)
            {
                int vclId = reader.ReadInt32();
                String vclName = common_var.ReadStr(ref reader);
                Int32 vclAccess = reader.ReadInt32();

                if (vclId == id)
                {
                    return vclName;
                }

                String res = FindInMsgGroup(id, ref reader);
                if (res != "")
                {
                    return res;
                }
            };
            return "";
        }

        /// <summary>
        /// Returns the name for a message group id. Int64.MinValue gives an empty string, and the
        /// reserved ids of createBaseMessageGroups give their phrases without touching the disk.
        /// Any other id is searched depth-first in Messages.smgr. An unknown id or any file problem
        /// gives an empty string, and file problems also show a message box.
        /// </summary>
        static public String FindMsgGroupById(Window owner, Int64 id)
        {
            if (id == Int64.MinValue)
            {
                return "";
            }
            else if (id == common_const.MSGG_ACTIVE)
            {
                return common_var.Lang.Str(common_const.phActiveMessages);
            }
            else if (id == common_const.MSGG_UNCONFIRMED)
            {
                return common_var.Lang.Str(common_const.phUnconfirmed);
            }
            else if (id == common_const.MSGG_ACTIONS)
            {
                return common_var.Lang.Str(common_const.phUserActions);
            }
            else if (id == common_const.MSGG_LIMITS)
            {
                return common_var.Lang.Str(common_const.phBordersViolation);
            }
            else if (id == common_const.MSGG_USERS)
            {
                return common_var.Lang.Str(common_const.phUsers);
            }

            else if (id == common_const.MSGG_ALL)
            {
                return common_var.Lang.Str(common_const.phAllMessages);
            }

            String vclFileName = currentProjectPath + "Messages.smgr";
            if (Directory.Exists(currentProjectPath))
            {
                if (File.Exists(vclFileName))
                {
                    FileStream   icsInFile;
                    BinaryReader vclReader;

                    try
                    {
                        icsInFile = File.OpenRead(vclFileName);
                    }
                    catch (Exception Exeption_)
                    {
                        wndMessageBox vclMB = new wndMessageBox(common_var.Lang.Str(common_const.phAccessError), common_var.Lang.Str(common_const.phFailedOpenFile) + ". " + Exeption_.Message, common_const.mbIconType.mbiError, common_const.mbButtonsType.mbbOK);
                        vclMB.Owner = owner; vclMB.ShowDialog();
                        return "";
                    };

                    vclReader = new BinaryReader(icsInFile);
                    try
                    {
                        // Загрузка групп сообщений
                        Int32 vclSize = vclReader.ReadInt32();
                        for (Int32 i = 0; i < vclSize; i++)
                        {
                            int vclId = vclReader.ReadInt32();
                            String vclName = common_var.ReadStr(ref vclReader);
                            Int32 vclAccess = vclReader.ReadInt32();

                            if (vclId == id)
                            {
                                return vclName;
                            }
                            String vclTmp = FindInMsgGroup(id, ref vclReader);
                            if (vclTmp != "")
                            {
                                return vclTmp;
                            }

                        }
                    }
                    catch (Exception Exeption_)
                    {
                        wndMessageBox vclMB = new wndMessageBox(common_var.Lang.Str(common_const.phReadError), Exeption_.Message, common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK);
                        vclMB.Owner = owner;
                        vclMB.ShowDialog();
                        return "";
                    }
                    finally
                    {
                        // This also runs after the returns inside the try, so the file is closed
                        // whether a name is found, not found or a read fails.
                        vclReader.Close();
                    };
                }
                else
                {
                    wndMessageBox vclMB = new wndMessageBox(common_var.Lang.Str(common_const.phNotFoundHe), common_var.Lang.Str(common_const.phFileNotFound) + ": " + vclFileName, common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK);
                    vclMB.Owner = owner;
                    vclMB.ShowDialog();
                    return "";
                }
            }
            else
            {
                wndMessageBox vclMB = new wndMessageBox(common_var.Lang.Str(common_const.phNotFoundShe), common_var.Lang.Str(common_const.phProjectFolderNotFound), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK);
                vclMB.Owner = owner;
                vclMB.ShowDialog();
                return "";
            };

            return "";
        }

        /// <summary>
        /// Rebuilds the variables tree and common_var.currentVariablesList from Variables.svrr: an
        /// Int32 count of top-level groups, each a name followed by a group in LoadGroup's layout.
        /// Both are cleared first, so after a failure they hold only what was read before it.
        /// Returns false after a message box when the folder or file is missing or unreadable.
        /// </summary>
        static public Boolean refreshVariables(Window owner, ItemCollection AItems)
        {
            String vclFileName = currentProjectPath + "Variables.svrr";
            common_var.currentVariablesList.Clear();
            AItems.Clear();
        
            if (Directory.Exists(currentProjectPath))
            {
                if (File.Exists(vclFileName))
                {
                    FileStream   icsInFile;
                    BinaryReader vclReader;

                    try
                    {
                        icsInFile = File.OpenRead(vclFileName);
                    }
                    catch (Exception Exeption_)
                    {
                        wndMessageBox vclMB = new wndMessageBox(common_var.Lang.Str(common_const.phAccessError), common_var.Lang.Str(common_const.phFailedOpenVariableFile) + ". " + Exeption_.Message, common_const.mbIconType.mbiError, common_const.mbButtonsType.mbbOK);
                        vclMB.Owner = owner;
                        vclMB.ShowDialog();
                        return false; 
                    };
                    vclReader = new BinaryReader(icsInFile);
                    try
                    {
                        // Загрузка групп переменных
                        Int32 vclSize = vclReader.ReadInt32();
                        for (Int32 i = 0; i < vclSize; i++)
                        {
                            treeViewItem vclGroupItem = new treeViewItem(common_var.ReadStr(ref vclReader), treeViewItemType.tvitFolder);
                            AItems.Add(vclGroupItem);
                            LoadGroup(ref vclGroupItem, ref vclReader);         
                        };
                        vclReader.Close();
                    }
                    catch (Exception Exeption_)
                    {
                        vclReader.Close();
                        wndMessageBox vclMB = new wndMessageBox(common_var.Lang.Str(common_const.phReadError), common_var.Lang.Str(common_const.phVarFileOpenHint) + " " + Exeption_.Message, common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK);
                        vclMB.Owner = owner;
                        vclMB.ShowDialog();
                        return false;
                    };
                }
                else
                {
                    wndMessageBox vclMB = new wndMessageBox(common_var.Lang.Str(common_const.phNotFoundHe), common_var.Lang.Str(common_const.phVariablesFileNotFound), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK);
                    vclMB.Owner = owner;
                    vclMB.ShowDialog();
                    return false;
                }
            }
            else
            {
                wndMessageBox vclMB = new wndMessageBox(common_var.Lang.Str(common_const.phNotFoundShe), common_var.Lang.Str(common_const.phProjectFolderNotFound), common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK);
                vclMB.Owner = owner;
                vclMB.ShowDialog();
                return false;
            };
            return true;
        }

        /// <summary>
        /// Converts device pixels to WPF device-independent units with the scale of the control's
        /// presentation source. Example: at 144 DPI M11 is 1.5, so _x is 144 and x = 300 gives 300
        /// * 96 / 144 = 200. The control must be on screen, because a visual with no presentation
        /// source leaves source null here.
        /// </summary>
        public static Point coordByDpi(Visual control, double x, double y)
        {
            Point result = new Point(0.0, 0.0);
            PresentationSource source = PresentationSource.FromVisual(control);
            double _x = 96.0 * source.CompositionTarget.TransformToDevice.M11;
            double _y = 96.0 * source.CompositionTarget.TransformToDevice.M22;

            result.X = x * 96.0 / _x;
            result.Y = y * 96.0 / _y;
            return result;
        }

        /// <summary>
        /// Returns true when the typed symbol should be refused: it holds a character other than 0
        /// to 9, or text with symbol appended parses to a number above max, or below min with no
        /// further digit able to bring it into range. Example: text 12, symbol 5, max 100 gives 125
        /// and true; text 1 gives 15 and false; min 10 and max 500 let the first digit 1 through.
        /// If the joined text does not parse as Int64, for example on overflow, only the digit test
        /// decides.
        /// </summary>
        public static Boolean checkInputInt(String symbol, String text, Int64 min, Int64 max)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            bool res = regex.IsMatch(symbol);

            Int64 vclTmp;
            if (Int64.TryParse(text + symbol, out vclTmp))
            {
                if ((vclTmp < min && vclTmp * 10 > max) || vclTmp > max)
                {
                    return true;
                }
            };
            return res;
        }
    }
}
