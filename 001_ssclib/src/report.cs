/*
 * Keeps one report of a project: an StiReport layout plus a list of links (report variables tied
 * to project variables) and a list of data sources, persisted as a report file and a binary info
 * file whose paths come from the project and report names. Save writes the layout first and then
 * the info file (name, version, links, sources); Load reads them back in the same order, and the
 * info file's link pass needs the loaded report dictionary. To build a report, QueryGetData sends
 * the variables, links and refreshed source columns to a server over a tcpclient. The reply then
 * flows through LoadVarValues and LoadSourceData. LoadSourceData prepares every source, fills
 * source tables block by block, and then finalizes and registers them with the report.
 */
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace ssclib
{
    /// <summary>
    /// Holds the in-memory state of one report; ProjectName and ReportName are the keys every file
    /// path is built from, so changing them without moving the files points Save and Load at
    /// different files.
    /// </summary>
    public class report
    {
        public string ProjectName;
        public string ReportName;
        /// <summary>
        /// Set to the local time when the object is constructed; it is not written to the info file
        /// and is not restored by Load.
        /// </summary>
        public DateTime CreationTime;
        public StiReport Report;
        public List<link> LinkList;
        public List<source> SourceList;

        /// <summary>
        /// Creates an empty report: no links, no sources and a fresh StiReport named after the
        /// report; nothing is read from disk until Load is called.
        /// </summary>
        public report(string projectName, string reportName)
        {
            this.ProjectName = projectName;
            this.ReportName = reportName;
            this.CreationTime = DateTime.Now;

            this.LinkList = new List<link>(16);
            this.SourceList = new List<source>(8);

            this.Report = new StiReport();
            this.Report.ReportName = reportName;
        }

        /// <summary>
        /// Creates a link owned by this report from a project variable ID, appends it to LinkList
        /// and returns it so the caller can configure it further.
        /// </summary>
        public link AddLink(Int64 projectVarID, String reportVarName, bool isDynamic)
        {
            link lnk = new link(this, projectVarID, reportVarName, isDynamic);
            this.LinkList.Add(lnk);

            return lnk;
        }

        /// <summary>
        /// Same as the ID overload but takes the project variable object; the new link is appended
        /// at the end, so link order follows the order of calls.
        /// </summary>
        public link AddLink(variable projectVar, String reportVarName, bool isDynamic)
        {
            link lnk = new link(this, projectVar, reportVarName, isDynamic);
            this.LinkList.Add(lnk);

            return lnk;
        }

        /// <summary>
        /// Appends an existing link as is, with no duplicate check, so adding the same link twice
        /// gives it two entries in LinkList.
        /// </summary>
        public void AddLink(ref link lnk)
        {
            this.LinkList.Add(lnk);
        }
        /// <summary>
        /// Removes the first LinkList entry that compares equal to lnk with == and stops there; if
        /// no entry matches, the list is left unchanged.
        /// </summary>
        public void DeleteLink(ref link lnk)
        {
            for (int i = 0; i < this.LinkList.Count; i++)
            {
                link lnkItem = this.LinkList[i];
                if (lnkItem == lnk)
                {
                    this.LinkList.Remove(lnkItem);
                    return;
                }
            }
        }

        public string GetLinkCountAsStr()
        {
            return this.LinkList.Count.ToString();
        }

        /// <summary>
        /// Creates a source owned by this report, appends it to SourceList and returns it; its
        /// position in SourceList is the source number the server uses in LoadSourceData.
        /// </summary>
        public source AddSource(string sourceName, string begin, string end, string interval, int layer, byte type, int combine,
            long msgGroupID, int msgType)
        {
            source src = new source(this, sourceName, begin, end, interval, layer, type, combine, msgGroupID, msgType);
            this.SourceList.Add(src);

            return src;
        }

        /// <summary>
        /// Linear, case-insensitive search by source name; the first match wins, so with names
        /// differing only in case the earlier source is returned, and null means no match.
        /// </summary>
        public source FindSourceByName(string sourceName)
        {
            for (int i = 0; i < this.SourceList.Count; i++)
            {
                if (String.Compare(this.SourceList[i].SourceName, sourceName, true) == 0)
                {
                    return this.SourceList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first source whose own link search finds lnk, or null when no source holds
        /// it.
        /// </summary>
        public source FindSourceByLink(ref link lnk)
        {
            for (int i = 0; i < this.SourceList.Count; i++)
            {
                source src = this.SourceList[i];
                if (src.FindLink(ref lnk) != null)
                {
                    return src;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches the StiReport's data sources, not SourceList, by case-insensitive name and
        /// returns the first match or null.
        /// </summary>
        public StiDataSource FindReportSourceByName(string sourceName)
        {
            for (int i = 0; i < this.Report.DataSources.Count; i++)
            {
                if (String.Compare(this.Report.DataSources[i].Name, sourceName, true) == 0)
                {
                    return this.Report.DataSources[i];
                }
            }

            return null;
        }

        public StiVariable FindVariableByName(string name)
        {
            return this.Report.Dictionary.Variables[name];
        }

        /// <summary>
        /// Case-insensitive lookup of a link by its report variable name; returns the first match
        /// or null.
        /// </summary>
        public link FindLinkByReportVarName(string reportVarName)
        {
            for (int i = 0; i < this.LinkList.Count; i++)
            {
                if (String.Compare(this.LinkList[i].ReportVarName, reportVarName, true) == 0)
                {
                    return this.LinkList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Removes a source in three steps: its data-store entry (registered under a fixed prefix
        /// plus the source name), its report data source, and finally the SourceList entry. An
        /// exception in any step is logged and ends the method, so later steps are not run.
        /// </summary>
        public void DeleteSource(ref source src)
        {
            try
            {
                StiData sdata = Report.Dictionary.DataStore["Simple-Scada Base." + src.SourceName];
                if (sdata != null)
                {
                    Report.Dictionary.DataStore.Remove(sdata);
                }

                StiDataSource sds = Report.Dictionary.DataSources[src.SourceName];
                if (sds != null)
                {
                    Report.Dictionary.DataSources.Remove(sds);
                }

                SourceList.Remove(src);
            }
            catch (Exception e)
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phExceptionWhileDeletingDataSource) + ". "
                                      + e.Message, true);
            }
        }

        /// <summary>
        /// Writes the link count as Int32 followed by each link's own record; LoadLinks reads
        /// exactly this layout.
        /// </summary>
        void SaveLinks(ref BinaryWriter writer)
        {
            int linkCount = this.LinkList.Count;
            writer.Write(linkCount);
            for (int i = 0; i < linkCount; i++)
            {
                this.LinkList[i].Save(ref writer);
            }
        }

        /// <summary>
        /// Reads the count written by SaveLinks and loads each link into a placeholder created with
        /// ID -1. A link is kept only when its ID was set by Load and the report dictionary has its
        /// variable, so this needs Report loaded first; rejected links are dropped silently.
        /// </summary>
        void LoadLinks(ref BinaryReader reader)
        {
            int linkCount = reader.ReadInt32();
            for (int i = 0; i < linkCount; i++)
            {
                link lnk = new link(this, -1, "", false);
                lnk.Load(ref reader);

                StiVariable variable = this.Report.Dictionary.Variables[lnk.ReportVarName];
                if ((lnk.ProjectVarID != -1) && (variable != null))
                {
                    AddLink(ref lnk);
                }
            }
        }

        /// <summary>
        /// Writes the source count as Int32 followed by each source's record, in SourceList order.
        /// </summary>
        void SaveSources(ref BinaryWriter writer)
        {
            int sourceCount = this.SourceList.Count;
            writer.Write(sourceCount);
            for (int i = 0; i < sourceCount; i++)
            {
                source src = this.SourceList[i];
                src.Save(ref writer);
            }
        }

        /// <summary>
        /// Each source is first appended with default settings (periodic type, combine window 250)
        /// and then overwritten by its saved record, so the SourceList order matches the saved
        /// order.
        /// </summary>
        void LoadSources(ref BinaryReader reader)
        {
            int sourceCount = reader.ReadInt32();
            for (int i = 0; i < sourceCount; i++)
            {
                source src = this.AddSource("", "", "", "", 0, common_const.ST_PERIODIC, 250, long.MinValue, 0);
                src.Load(ref reader);
            }
        }

        /// <summary>
        /// Saves the report layout first and stops at its first error; the info file is written
        /// only when the layout save returned 0. Returns 0 on success, 1 from the layout step, or
        /// the info-file error code.
        /// </summary>
        public int Save()
        {
            int saveError = SaveReportFile();
            if (saveError != 0)
            {
                return saveError;
            }

            saveError = SaveInfoFile();
            if (saveError != 0)
            {
                return saveError;
            }

            return 0;
        }

        /// <summary>
        /// Writes the version constants in the fixed order major, minor, release, build, day,
        /// month, year; the reader in LoadInfoFile must consume the same sequence.
        /// </summary>
        void SaveVersion(ref BinaryWriter writer)
        {
            writer.Write(common_const.pvMajor);
            writer.Write(common_const.pvMinor);
            writer.Write(common_const.pvRelease);
            writer.Write(common_const.pvBuild);
            writer.Write(common_const.pvDay);
            writer.Write(common_const.pvMonth);
            writer.Write(common_const.pvYear);
        }

        /// <summary>
        /// FileMode.Create truncates any existing info file. The record order is report name,
        /// version, links, sources, which must match LoadInfoFile. The writer is closed on both the
        /// success and the error path.
        /// </summary>
        int SaveInfoFile()
        {
            FileStream fs = File.Open(common_var.GetReportInfoFilePath(this.ProjectName, this.ReportName), FileMode.Create);
            BinaryWriter writer = new BinaryWriter(fs);

            try
            {
                common_var.WriteStr(ref writer, this.Report.ReportName);
                SaveVersion(ref writer);
                SaveLinks(ref writer);
                SaveSources(ref writer);

                writer.Close();
            }
            catch (Exception e)
            {
                writer.Close();
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phWriteErrorInfoFile) + ". "
                                        + e.Message, true);
                return common_const.EC_INFO_WRITE;
            }

            return 0;
        }

        /// <summary>
        /// Saves the layout through StiReport.Save to the path built from the current names; any
        /// exception is logged and turned into 1.
        /// </summary>
        int SaveReportFile()
        {
            try
            {
                string repFilePath = common_var.GetReportFilePath(this.ProjectName, this.ReportName);
                Report.Save(repFilePath);
            }
            catch (Exception e)
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phSaveErrorMainFile) + ". " + e.Message, true);
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Checks the report file before the info file, so when both are missing only the
        /// report-file code is returned.
        /// </summary>
        int CheckReportFiles(string repFile, string infoFile)
        {
            if (!File.Exists(repFile))
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phMainReportFileNotFound) + ". "
                                        + common_var.Lang.Str(common_const.phPath) + ": \"" + repFile + "\"", true);
                return common_const.EC_REPORT_FILE_NOT_FOUND;
            }

            if (!File.Exists(infoFile))
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phInfoFileNotFound) + ". "
                                         + common_var.Lang.Str(common_const.phPath) + ": \"" + infoFile + "\"", true);
                return common_const.EC_INFO_FILE_NOT_FOUND;
            }

            return 0;
        }

        /// <summary>
        /// Reads the info file in the order SaveInfoFile wrote it. The stored report name is read
        /// and discarded, so the name in the file does not change ReportName. Failing to open the
        /// file and failing while reading both return EC_INFO_READ.
        /// </summary>
        int LoadInfoFile(string filePath)
        {
            FileStream fs;

            try
            {
                fs = File.OpenRead(filePath);
            }
            catch (Exception e)
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phCouldNotOpenInfoFile) + ". "
                                        + e.Message, true);
                return common_const.EC_INFO_READ;
            }

            BinaryReader binReader = new BinaryReader(fs);

            try
            {
                common_var.ReadStr(ref binReader);
                common_var.LoadVersion(ref binReader);
                LoadLinks(ref binReader);
                LoadSources(ref binReader);

                binReader.Close();
            }
            catch (Exception e)
            {
                binReader.Close();
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phReadErrorWhileReadingInfoFile) + ". "
                                       + e.Message, true);
                return common_const.EC_INFO_READ;
            }

            return 0;
        }

        /// <summary>
        /// Resets links, sources and Report before anything else. If a file is missing or the
        /// layout fails to load, the method returns with empty lists and with Report either null or
        /// only partly loaded. The layout must load before the info file, because LoadLinks checks
        /// variables in Report.Dictionary.
        /// </summary>
        public int Load()
        {
            this.LinkList.Clear();
            this.SourceList.Clear();
            this.Report = null;

            string repFile = common_var.GetReportFilePath(this.ProjectName, this.ReportName);
            string infoFile = common_var.GetReportInfoFilePath(this.ProjectName, this.ReportName);

            int reportFilesError = CheckReportFiles(repFile, infoFile);
            if (reportFilesError != 0)
            {
                return reportFilesError;
            }

            try
            {
                this.Report = new StiReport();
                this.Report.Load(repFile);
            }
            catch (Exception e)
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phExceptionOccurredWhileLoadingMainFile) + ". "
                                        + e.Message, true);
                return common_const.EC_REPORT_READ;
            }

            return LoadInfoFile(infoFile);
        }

        /// <summary>
        /// Deletes the report file and the info file independently; a failure on one is logged and
        /// does not stop the other. The result is always 0.
        /// </summary>
        public int Delete()
        {
            string fullPath = common_var.GetReportFilePath(this.ProjectName, this.ReportName);
            if (File.Exists(fullPath))
            {
                try
                {
                    File.Delete(fullPath);
                }
                catch (Exception e)
                {
                    common_var.Log.WriteStr(common_var.Lang.Str(common_const.phErrorDeletingFile) + " \""
                                                   + fullPath + "\". " + e.Message, true);
                }
            }

            fullPath = common_var.GetReportInfoFilePath(this.ProjectName, this.ReportName);
            if (File.Exists(fullPath))
            {
                try
                {
                    File.Delete(fullPath);
                }
                catch (Exception e)
                {
                    common_var.Log.WriteStr(common_var.Lang.Str(common_const.phErrorDeletingFile) + " \""
                                           + fullPath + "\". " + e.Message, true);
                }
            }

            return 0;
        }

        /// <summary>
        /// Both files must exist under the current name. They are copied to the new name with
        /// overwrite, then the object takes the new name and is saved, so the new files end up
        /// holding the current in-memory state. The files under the old name are left in place.
        /// </summary>
        public bool SaveAs(string newName)
        {
            string oldRepFile = common_var.GetReportFilePath(this.ProjectName, this.ReportName);
            string oldInfoFile = common_var.GetReportInfoFilePath(this.ProjectName, this.ReportName);

            if (!File.Exists(oldRepFile))
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phMainReportFileNotFound) + "!", true);
                return false;
            }

            if (!File.Exists(oldInfoFile))
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phInfoFileNotFound) + "!", true);
                return false;
            }

            string newRepFile = common_var.GetReportFilePath(this.ProjectName, newName);
            string newInfoFile = common_var.GetReportInfoFilePath(this.ProjectName, newName);

            try
            {
                File.Copy(oldRepFile, newRepFile, true);
            }
            catch (Exception e)
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phFailedCopyMainFile) + " " + e.Message, true);
                return false;
            }

            try
            {
                File.Copy(oldInfoFile, newInfoFile, true);
            }
            catch (Exception e)
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phFailedCopyInfoFile) + " " + e.Message, true);
                return false;
            }

            // Save report with new name
            this.ReportName = newName;
            this.Report.ReportName = newName;
            return Save() == 0;
        }

        /// <summary>
        /// FindReportByName returns a code telling whether the new name is taken. Only EC_NONE
        /// proceeds: both files are moved, the object is renamed and saved again, and the result of
        /// that Save is ignored. Every other code is logged and returned unchanged.
        /// </summary>
        public int Rename(string newName)
        {
            int nameExist = common_var.FindReportByName(this.ProjectName, newName);
            switch (nameExist)
            {
            case common_const.EC_REPORT_EXISTS:
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phAlreadyExistsReport), true);
                break;

            case common_const.EC_INFO_EXISTS:
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phAlreadyExistsInfo), true);
                break;

            case common_const.EC_NONE:
                try
                {
                    string oldFile = common_var.GetReportFilePath(this.ProjectName, this.ReportName);
                    string newFile = common_var.GetReportFilePath(this.ProjectName, newName);
                    // The report file is moved before the info file; if the second move throws,
                    // the first has already happened and the method returns EC_REPORT_RENAME.
                    File.Move(oldFile, newFile);

                    oldFile = common_var.GetReportInfoFilePath(this.ProjectName, this.ReportName);
                    newFile = common_var.GetReportInfoFilePath(this.ProjectName, newName);
                    File.Move(oldFile, newFile);

                    this.ReportName = newName;
                    // Report can be null here after a failed Load, hence the check.
                    if (this.Report != null)
                    {
                        this.Report.ReportName = this.ReportName;
                    }
                    Save();
                }
                catch (Exception e)
                {
                    common_var.Log.WriteStr(common_var.Lang.Str(common_const.phRenameReportError) + " " + e.Message, true);
                    return common_const.EC_REPORT_RENAME;
                }

                return 0;

            default:
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phAlreadyExistsFile), true);
                break;
            }

            return nameExist;
        }

        /// <summary>
        /// Brings a source's table columns in line with the report's data source of the same name
        /// before a query. Rows are cleared. A column is kept if it has a non-empty linkCode
        /// property or if the report data source has a non-calculated column of the same name.
        /// Without a source table, only bad links are removed.
        /// </summary>
        public void RefreshSourceTable(ref source src)
        {
            if (src.SourceTable == null)
            {
                src.DeleteBadLinks();
                return;
            }

            src.SourceTable.Clear();
            // to know is column used in report or not
            for (int i = 0; i < src.SourceTable.Columns.Count; i++)
            {
                DataColumn col = src.SourceTable.Columns[i];
                object linkCode = col.ExtendedProperties["linkCode"];
                string strLinkCode = "";

                if (linkCode != null)
                {
                    strLinkCode = linkCode.ToString();
                }

                // Every column gets a needDelete flag here: true when it has no linkCode, for
                // example a plain column added in the designer with no link.
                if (col.ExtendedProperties["needDelete"] == null)
                {
                    col.ExtendedProperties.Add("needDelete", strLinkCode == "");
                }
                else
                {
                    col.ExtendedProperties["needDelete"] = strLinkCode == "";
                }
            }

            StiDataSource ds = this.Report.Dictionary.DataSources[src.SourceName];
            if (ds != null)
            {
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    StiDataColumn sdc = ds.Columns[i];
                    if (sdc is StiCalcDataColumn)
                    {
                        // calculated columns are skipped
                        continue;
                    }

                    // Nullable column types are reduced to their base type, so an int? report
                    // column makes the table column int.
                    Type tp = Nullable.GetUnderlyingType(sdc.Type);
                    if (tp == null)
                    {
                        tp = sdc.Type;
                    }

                    DataColumn dc = src.SourceTable.Columns[sdc.Name];

                    if (dc != null)
                    {
                        // this variable will not be deleted
                        dc.ExtendedProperties["needDelete"] = false;

                        dc.DataType = tp;
                    }
                }

                // Walks from the last column down to index 1 so removals do not shift columns
                // still to be visited; the column at index 0 is not visited. Kept columns lose
                // their temporary needDelete flag.
                for (int i = src.SourceTable.Columns.Count - 1; i > 0; i--)
                {
                    DataColumn col = src.SourceTable.Columns[i];
                    bool needDelete = (bool)col.ExtendedProperties["needDelete"];
                    if (needDelete)
                    {
                        src.SourceTable.Columns.Remove(col);
                    }
                    else
                    {
                        col.ExtendedProperties.Remove("needDelete");
                    }
                }
            }
            else if (src.Periodic != common_const.ST_MESSAGES)
            {
                src.SourceTable.Columns.Clear();
            }

            src.DeleteBadLinks();
        }

        /// <summary>
        /// Sends an error reply for this report: project name, report name, then the error text
        /// with line breaks replaced by spaces so it goes out on one line.
        /// </summary>
        public void QueryBuildError(ref tcpclient client, string error)
        {
            client.Write(ProjectName);
            client.Write(ReportName);
            client.Write(error.Replace(Environment.NewLine, " "));
        }

        /// <summary>
        /// Writes the request in a fixed order: project and report names, the variables, the links,
        /// then the sources. Each source is refreshed just before its query so the server sees the
        /// current column set. paramsList is passed only to the sources.
        /// </summary>
        public void QueryGetData(ref tcpclient client, List<SourceParams> paramsList)
        {
            client.Write(this.ProjectName);
            client.Write(this.ReportName);

            // Write variables
            client.Write(this.Report.Dictionary.Variables.Count);
            for (int i = 0; i < this.Report.Dictionary.Variables.Count; i++)
            {
                StiVariable sv = this.Report.Dictionary.Variables[i];
                // A non-string variable whose text value contains a line break throws here, ending
                // the request at this point.
                if ((sv.Type != typeof(string)) && (sv.Value != null) && (sv.Value.IndexOf(Environment.NewLine) != -1))
                {
                    throw new Exception(
                        (common_var.Lang.Str(common_const.phVariable) + " \"" + sv.Name + "\" " + common_var.Lang.Str(common_const.phCannotAcceptMultiLineValues) + ": \"" + sv.Value + "\"!"));
                }

                client.Write(sv.Name);
                // Each variable is sent as its name, a has-value flag, and, when it has a value, a
                // DateTime flag followed by either the DateTime or the text value.
                client.Write(sv.ValueObject != null);  // True if not null
                if (sv.ValueObject != null)
                {
                    client.Write(sv.ValueObject is DateTime);
                    switch (sv.ValueObject)
                    {
                        case DateTime dt:
                            client.Write(dt);
                            break;
                        default:
                            client.Write(sv.Value);
                            break;
                    }
                }
            }

            // Write links
            client.Write(this.LinkList.Count);
            for (int i = 0; i < this.LinkList.Count; i++)
            {
                this.LinkList[i].GetQuery(ref client);
            }

            // Write sources
            client.Write(this.SourceList.Count);
            for (int i = 0; i < this.SourceList.Count; i++)
            {
                source src = this.SourceList[i];
                this.RefreshSourceTable(ref src);
                src.GetQuery(ref client, paramsList);
            }
        }

        /// <summary>
        /// Writes one received sample into a cell; aArg picks the part stored (value, timestamp or
        /// quality) and aDT the column type. A DateTime column gets the value or quality as an OLE
        /// Automation date, while other columns get the timestamp as an OA date number. Any other
        /// aArg leaves the cell untouched.
        /// </summary>
        void SetCellValue(byte aArg, ref Type aDT, ref DataRow aRow, int aCol, double aValue, DateTime aTimestamp, uint aQuality)
        {
            switch (aArg)
            {
                case common_const.ART_VALUE:
                    if (aDT == typeof(DateTime))
                    {
                        aRow[aCol] = DateTime.FromOADate(aValue);
                    }
                    else
                    {
                        aRow[aCol] = aValue;
                    }
                    break;

                case common_const.ART_TIMESTAMP:
                    if (aDT == typeof(DateTime))
                    {
                        aRow[aCol] = aTimestamp;
                    }
                    else
                    {
                        aRow[aCol] = aTimestamp.ToOADate();
                    }
                    break;

                case common_const.ART_QUALITY:
                    if (aDT == typeof(DateTime))
                    {
                        aRow[aCol] = DateTime.FromOADate(aQuality);
                    }
                    else
                    {
                        aRow[aCol] = aQuality;
                    }
                    break;
            }
        }

        /// <summary>
        /// Finds or makes the row for ATimestamp in a table sorted by the time column, moving the
        /// cursor APos forward. It relies on the timestamps of one column arriving in ascending
        /// order. It returns null when the row at or behind the cursor is earlier by no more than
        /// Combine milliseconds. In that case the sample is merged away rather than given a new
        /// row.
        /// </summary>
        DataRow GetRowByTime(int ATimeColIndex, ref source ASource, DateTime ATimestamp, ref int APos)
        {
            DataRow row = null;

            // В случае, если новая строка добавляется в конец таблицы ...
            if (ASource.SourceTable.Rows.Count <= APos)
            {
                row = ASource.SourceTable.NewRow();
                ASource.SourceTable.Rows.InsertAt(row, APos);
                row[ATimeColIndex] = ATimestamp;
                return row;
            }

            // Выделяем дату/время из строки номер pos
            DateTime curTimestamp = (DateTime)ASource.SourceTable.Rows[APos][ATimeColIndex];
            int cr = DateTime.Compare(curTimestamp, ATimestamp);

            if (cr == 0)
            {
                row = ASource.SourceTable.Rows[APos];
                return row;
            }
            else
            {
                TimeSpan time = (ATimestamp - curTimestamp);
                // Combine example: with Combine 250 and the cursor row at t=0 ms, a sample at
                // t=200 ms returns null and is dropped, while one at t=500 ms goes on to the
                // search below.
                if (cr < 0 && time.TotalMilliseconds <= ASource.Combine)
                {
                    return row;
                }

                // Moves forward while the sample is later than the cursor row. With rows at t=0
                // and t=1000 and a sample at t=500, the cursor stops at 1 and the new row is
                // inserted there, before t=1000. Running off the end leaves APos equal to the row
                // count, so the insert appends.
                while (ATimestamp > curTimestamp && APos < ASource.SourceTable.Rows.Count)
                {
                    APos++;
                    if (APos < ASource.SourceTable.Rows.Count)
                    {
                        curTimestamp = (DateTime)ASource.SourceTable.Rows[APos][ATimeColIndex];
                        cr = DateTime.Compare(curTimestamp, ATimestamp);

                        if (cr == 0)
                        {
                            row = ASource.SourceTable.Rows[APos];
                            return row;
                        }
                        else
                        {
                            if (cr < 0)
                            {
                                if ((ATimestamp - curTimestamp).TotalMilliseconds <= ASource.Combine)
                                {
                                    return row;
                                }
                            }
                        }
                    }
                }
            }

            // If data not found
            row = ASource.SourceTable.NewRow();
            ASource.SourceTable.Rows.InsertAt(row, APos);
            row[ATimeColIndex] = ATimestamp;
            return row;
        }
        /// <summary>
        /// Reads one periodic record: Int32 row number, double value, DateTime in the server's
        /// encoding, UInt32 quality.
        /// </summary>
        void ReadPeriodicStr(ref BinaryReader AReader, out int ANumber, out double AV, out DateTime AT, out uint AQ)
        {
            ANumber = AReader.ReadInt32();
            AV = AReader.ReadDouble();
            AT = common_var.ReadDelphiDateTime(ref AReader);
            AQ = AReader.ReadUInt32();
        }

        /// <summary>
        /// Same layout as the periodic record but without the row number, because on-change rows
        /// are located by time.
        /// </summary>
        void ReadOnChangeStr(ref BinaryReader AReader, out double AV, out DateTime AT, out uint AQ)
        {
            AV = AReader.ReadDouble();
            AT = common_var.ReadDelphiDateTime(ref AReader);
            AQ = AReader.ReadUInt32();
        }
        /// <summary>
        /// Fills one column of a periodic source, whose rows were already created by
        /// FillTableByTime, until maxPos or the end of the stream. Each record names its row
        /// directly. Out-of-range row numbers are logged using a 1-based number and skipped. Any
        /// exception is logged and ends this column only.
        /// </summary>
        void LoadPeriodic(byte dbVer, long maxPos, ref BinaryReader reader, ref source src, ref DataColumn col, ref link lnk)
        {
            Type tp = col.DataType;
            try
            {
                int numb = 0;
                while (((reader.BaseStream.Position < maxPos) && (reader.BaseStream.Position < reader.BaseStream.Length)))
                {
                    int itemNumber;
                    double val;
                    DateTime time;
                    uint quality;
                    this.ReadPeriodicStr(ref reader, out itemNumber, out val, out time, out quality);
                    // Write data
                    if ((itemNumber < 0) || (itemNumber >= src.SourceTable.Rows.Count))
                    {
                        common_var.Log.WriteStr((src.SourceName + " | " + common_var.Lang.Str(common_const.phSourceContains) + " " + src.SourceTable.Rows.Count.ToString() + " " + common_var.Lang.Str(common_const.phLinesButServerPassed) + " " + (itemNumber + 1).ToString()) + " " + common_var.Lang.Str(common_const.phForColumn) + " \"" + col.ColumnName + "\"!", false);
                    }
                    else
                    {
                        numb++;

                        DataRow row = src.SourceTable.Rows[itemNumber];
                        // Bool columns get the value rounded to the nearest integer, and TimeSpan
                        // columns take the value as seconds, for example 90.0 becomes 1.5 minutes.
                        // All other types go through SetCellValue using the link's argument.
                        if (tp == typeof(bool))
                        {
                            row[col.Ordinal] = Math.Round(val);
                        }
                        else if (tp == typeof(TimeSpan))
                        {
                            row[col.Ordinal] = TimeSpan.FromSeconds(val);
                        }
                        else
                        {
                            SetCellValue(lnk.Argument, ref tp, ref row, col.Ordinal, val, time, quality);
                        }
                    }
                }
                // numb counts only the records actually stored, so it can be lower than the number
                // of records read.
                common_var.Log.WriteStr((src.SourceName + " | " + common_var.Lang.Str(common_const.phLoaded) + " " + numb.ToString() + " " + common_var.Lang.Str(common_const.phRowsForColumn) + " \"" + col.ColumnName + "\". " + common_var.Lang.Str(common_const.phTotalRows) + ": " + src.SourceTable.Rows.Count.ToString()), false);
            }
            catch (Exception e)
            {
                common_var.Log.WriteStr(src.SourceName + " | " + col.ColumnName + " | " + e.Message, true);
            }
        }
        /// <summary>
        /// Fills one column of an on-change source by matching each record's time against the time
        /// column found by FindTimeColumn. Without that column nothing is loaded. The cursor pos
        /// starts at 0 for every column and only moves forward.
        /// </summary>
        void LoadChange(byte dbVer, long maxPos, ref BinaryReader reader, ref source src, ref DataColumn col, ref link lnk)
        {
            Type tp = col.DataType;
            try
            {
                DataColumn timestampCol = common_var.FindTimeColumn(src.SourceTable, "Время", true);
                if (timestampCol == null)
                {
                    common_var.Log.WriteStr(common_var.Lang.Str(common_const.phErrorTimeColumnMissing) + " \"" + src.SourceName + "\"!", true);
                    return;
                }

                int numb = 0;
                int pos = 0;

                // PrevQuality starts at uint.MaxValue so the first record can never count as a
                // repeat.
                double PrevValue = 0;
                uint PrevQuality = uint.MaxValue;

                while (((reader.BaseStream.Position < maxPos) && (reader.BaseStream.Position < reader.BaseStream.Length)))
                {
                    double val;
                    DateTime time;
                    uint quality;
                    this.ReadOnChangeStr(ref reader, out val, out time, out quality);
                    bool isBadQuality = false;
                    // Bad quality depends on the data version: for version 0 it is a quality equal
                    // to 3, otherwise bit 32 being set. Bad records are skipped and do not become
                    // the previous value.
                    if (dbVer == 0)
                    {
                        isBadQuality = (quality == 3);
                    }
                    else
                    {
                        isBadQuality = ((quality & 32) == 32);
                    }
                    // Skip same values on onchange logs
                    if (!(((PrevQuality != uint.MaxValue) && (PrevQuality == quality) && (PrevValue == val))
                        || isBadQuality))
                    {
                        DataRow row = GetRowByTime(timestampCol.Ordinal, ref src, time, ref pos);
                        // A null row means the sample fell inside the Combine window; it is not
                        // counted and does not update the previous value and quality.
                        if (row != null)
                        {
                            numb++;
                            SetCellValue(lnk.Argument, ref tp, ref row, col.Ordinal, val, time, quality);

                            PrevValue = val;
                            PrevQuality = quality;
                        }
                    }
                }
                common_var.Log.WriteStr((src.SourceName + " | " + common_var.Lang.Str(common_const.phLoaded) + " " + numb.ToString() + " " + common_var.Lang.Str(common_const.phRowsForColumn) + " \"" + col.ColumnName + "\"."), false);
                
            }
            catch (Exception e)
            {
                common_var.Log.Write(e, true);
            }
        }
        /// <summary>
        /// Reads message records until maxPos or the end of the stream. Each record becomes one new
        /// appended row, with fields assigned by each column's linkCode. Every column must carry a
        /// linkCode property, because a missing one throws and the catch below ends the loop for
        /// this block.
        /// </summary>
        void LoadMessages(byte dbVer, long maxPos, ref BinaryReader reader, ref source src)
        {
            try
            {
                int numb = 0;
                while (((reader.BaseStream.Position < maxPos) && (reader.BaseStream.Position < reader.BaseStream.Length)))
                {
                    DateTime timestamp = common_var.ReadDelphiDateTime(ref reader);
                    // Field order in a record: timestamp, one-byte type, text, Int32 ID, Int32
                    // group ID, object name, recover time, confirm time, user name.
                    int msgType = reader.ReadByte();
                    string msgText = common_var.ReadDelphiStr(ref reader);
                    int msgID = reader.ReadInt32();
                    int msgGroupID = reader.ReadInt32();
                    String objName = common_var.ReadDelphiStr(ref reader);
                    DateTime recoverTs = common_var.ReadDelphiDateTime(ref reader);
                    DateTime confirmTs = common_var.ReadDelphiDateTime(ref reader);
                    String user = common_var.ReadDelphiStr(ref reader);

                    DataRow row = src.SourceTable.NewRow();
                    for (int i = 0; i < src.SourceTable.Columns.Count; i++)
                    {
                        switch (src.SourceTable.Columns[i].ExtendedProperties["linkCode"].ToString())
                        {
                            case "colTimestamp":
                                row[i] = timestamp;
                                break;
                            case "colMsgGroupId":
                                row[i] = msgGroupID;
                                break;
                            case "colMsgId":
                                row[i] = msgID;
                                break;
                            case "colMsgType":
                                row[i] = msgType;
                                break;
                            case "colMsgText":
                                row[i] = msgText;
                                break;
                            case "colMsgObject":
                                row[i] = objName;
                                break;
                            case "colMsgRecover":
                                // Recover and confirm times whose OA date value is 2 or less are
                                // stored as DBNull instead of a DateTime.
                                if (recoverTs.ToOADate() > 2)
                                {
                                    row[i] = recoverTs;
                                }
                                else
                                {
                                    row[i] = DBNull.Value;
                                }
                                break;
                            case "colMsgConfirm":
                                if (confirmTs.ToOADate() > 2)
                                {
                                    row[i] = confirmTs;
                                }
                                else
                                {
                                    row[i] = DBNull.Value;
                                }
                                break;
                            case "colMsgDuration":
                                // Duration is the absolute gap between recover time and message
                                // time. For example, 10:00:00 and 10:05:30 give 00:05:30; it is
                                // DBNull when either time fails the check above.
                                if ((recoverTs.ToOADate() > 2) && (timestamp.ToOADate() > 2))
                                {
                                    row[i] = (recoverTs - timestamp).Duration();
                                }
                                else
                                {
                                    row[i] = DBNull.Value;
                                }
                                break;
                            case "colMsgUser":
                                row[i] = user;
                                break;
                        }
                    }
                    src.SourceTable.Rows.Add(row);
                    numb++;
                }
            }
            catch (Exception e)
            {
                common_var.Log.WriteStr(src.SourceName + " | " + e.Message, true);
            }
        }

        /// <summary>
        /// Routes one data block to the loader for the source's type. For periodic and on-change
        /// sources the link's report variable name must match a table column, or the block is
        /// logged and skipped. Message sources are called with a null link and no column.
        /// </summary>
        void LoadDataForSource(byte dbVer, long maxPos, ref BinaryReader reader, ref source src, ref link lnk)
        {
            DataColumn col = null;

            if (lnk != null)
            {
                col = src.SourceTable.Columns[lnk.ReportVarName];
                if (col == null)
                {
                    common_var.Log.WriteStr(common_var.Lang.Str(common_const.phColumnWithName) + " \"" + lnk.ReportVarName + "\" " + common_var.Lang.Str(common_const.phNotFoundInDataSource) + " \"" + src.SourceName + "\"!", true);
                    return;
                }
            }

            try
            {
                switch (src.Periodic)
                {
                    case common_const.ST_PERIODIC: // по времени
                        this.LoadPeriodic(dbVer, maxPos, ref reader, ref src, ref col, ref lnk);
                        break;

                    case common_const.ST_ON_CHANGE: // по изменению
                        this.LoadChange(dbVer, maxPos, ref reader, ref src, ref col, ref lnk);
                        break;

                    case common_const.ST_MESSAGES: // события
                        LoadMessages(dbVer, maxPos, ref reader, ref src);
                        break;
                }
            }
            catch (Exception e)
            {
                common_var.Log.Write(e, true);
            }
        }

        /// <summary>
        /// Reads variable values from the server's reply. Layout: Int32 count, then per entry a
        /// present flag and, when it is set, name, Int32 type and a value whose encoding depends on
        /// the type. Values from varParams are applied afterwards and override those from the
        /// stream.
        /// </summary>
        public void LoadVarValues(ref BinaryReader AData, List<VarParams> varParams)
        {
            int vars = AData.ReadInt32();
            common_var.Log.WriteStr("Received var values: " + vars.ToString(), false);

            for (int i = 0; i < vars; i++)
            {
                if (AData.ReadBoolean())
                {
                    string vName = common_var.ReadDelphiStr(ref AData);
                    StiVariable var = this.Report.Dictionary.Variables[vName];
                    int varType = AData.ReadInt32();

                    // Only variables found in the report dictionary have their values read and
                    // assigned.
                    if (var != null)
                    {
                        switch (varType)
                        {
                            case common_const.DT_BOOLEAN:
                                // A received boolean arrives as Int32. A bool variable gets
                                // nonzero as true, a string variable gets the number's text (for
                                // example 1 becomes "1"), and any other type gets 1 or 0.
                                int vlt = AData.ReadInt32();
                                if (var.Type == typeof(bool))
                                {
                                    var.ValueObject = (vlt != 0);
                                }
                                else
                                {
                                    if (var.Type == typeof(string))
                                    {
                                        var.ValueObject = vlt.ToString();
                                    }
                                    else
                                    {
                                        if (vlt != 0)
                                        {
                                            var.ValueObject = 1;
                                        }
                                        else
                                        {   
                                            var.ValueObject = 0;
                                        }
                                    }
                                }
                                break;

                            case common_const.DT_SINGLE:
                            case common_const.DT_DOUBLE:
                                // Single and double values are stored through their text form,
                                // leaving the conversion to the variable's type to the variable
                                // itself.
                                var.Value = common_var.ReadDelphiDouble(ref AData).ToString();
                                break;

                            case common_const.DT_DATETIME:
                                var.ValueObject = common_var.ReadDelphiDateTime(ref AData);
                                break;

                            default:
                                var.Value = common_var.ReadDelphiStr(ref AData);
                                break;
                        }
                    }
                }
            }
            common_var.Log.WriteStr("All var values was loaded!", false);

            if (varParams != null)
            {
                for (int i = 0; i < varParams.Count; i++)
                {
                    VarParams param = varParams[i];
                    StiVariable var = this.Report.Dictionary.Variables[param.VarName];

                    if (var != null)
                    {
                        try
                        {
                            // Parameters typed etDT set the DateTime object directly; all others
                            // are assigned as text. A failed assignment is logged and the next
                            // parameter is processed.
                            if (param.VarType == (byte)common_const.reportVarTypeEnum.etDT)
                            {
                                var.ValueObject = param.ValueDT;
                            }
                            else
                            {
                                var.Value = param.Value;
                            }
                        }
                        catch (Exception e)
                        {
                            common_var.Log.WriteStr("Failed to set value to variable \"" + param.VarName + "\"! " +  e.Message, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prepares every source before data arrives: clears its rows, registers its data with the
        /// report, and, for periodic sources, builds the time rows. Returns false as soon as a
        /// begin or end variable is missing, which makes LoadSourceData stop. step records the last
        /// stage reached so the wrapped exception shows where it failed.
        /// </summary>
        bool SourcesInit()
        {
            string sourceNameForExceptionLog = "";
            byte step = 0;

            try
            {
                StiVariablesCollection vars = this.Report.Dictionary.Variables;
                step = 1;
                for (int i = 0; i < this.SourceList.Count; i++)
                {
                    source src = this.SourceList[i];

                    sourceNameForExceptionLog = src.SourceName;
                    step = 2;
                    // Очищаем таблицу данных
                    src.SourceTable.Clear();
                    step = 3;
                    // Регистрируем источник данных на отчете
                    Report.RegData("Simple-Scada Base", src.SourceData);

                    step = 4;
                    StiVariable begVar = vars[src.BeginName];
                    StiVariable endVar = vars[src.EndName];

                    if (begVar == null)
                    {
                        common_var.Log.WriteStr((src.SourceName + " | " + common_var.Lang.Str(common_const.phStartVariableNotFound) + " \"" + src.BeginName + "\"!"), true);
                        return false;
                    }

                    if (endVar == null)
                    {
                        common_var.Log.WriteStr((src.SourceName + " | " + common_var.Lang.Str(common_const.phEndVariableNotFound) + " \"" + src.EndName + "\"!"), true);
                        return false;
                    }

                    step = 5;
                    // Begin and end variables must hold DateTime objects; any other value makes
                    // the cast throw, and the exception is wrapped with step 5.
                    DateTime beginTime = (DateTime)begVar.ValueObject;
                    DateTime endTime = (DateTime)endVar.ValueObject;

                    step = 6;
                    // Определяем шаг для периодического источника, по умолчанию = 60
                    long interval = 60;
                    if (src.Periodic == common_const.ST_PERIODIC)
                    {
                        interval = (long)vars[src.IntervalName].ValueObject;
                    }

                    step = 7;
                    // An interval of 0 or below, other than -1, is replaced by the whole span in
                    // seconds, with 1 as the minimum. For example, a one-hour span gives 3600, and
                    // equal begin and end give 1; -1 is passed on unchanged.
                    if (interval <= 0 && interval != -1)
                    {
                        interval = Convert.ToInt64((endTime - beginTime).TotalSeconds);
                        if (interval <= 0)
                        {
                            interval = 1;
                        }
                    }

                    step = 8;
                    // Если источник типа по времени
                    if (src.Periodic == common_const.ST_PERIODIC)
                    {
                        src.FillTableByTime(ref src, beginTime, endTime, interval);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("LoadSourceData.InitSources exception, source name = " + sourceNameForExceptionLog
                                                                    + ", step = " + step + ", msg = " + e.Message, e);
            }
            return true;
        }

        /// <summary>
        /// Finishes every source after all blocks are read. Periodic sources drop rows left empty,
        /// on-change sources build their final table from the begin time, and message sources are
        /// left as loaded. Each source's data is then registered with the report again. An
        /// on-change source without a begin variable is logged and skipped, so it is not registered
        /// again.
        /// </summary>
        void SourcesDoneAndRegData()
        {
            string sourceNameForExceptionLog = "";
            byte step = 0;

            try
            {
                for (int i = 0; i < this.SourceList.Count; i++)
                {
                    source src = this.SourceList[i];

                    sourceNameForExceptionLog = src.SourceName;

                    switch (src.Periodic)
                    {
                        case common_const.ST_PERIODIC: // по времени
                            step = 1;
                            // Удаляем строки, не содержавшие данных
                            src.ClearEmptyRows(ref src, src.EmptyRows);
                            break;

                        case common_const.ST_ON_CHANGE: // по изменению
                            step = 2;
                            StiVariable begVar = this.Report.Dictionary.Variables[src.BeginName];
                            step = 3;
                            if (begVar == null)
                            {
                                common_var.Log.WriteStr((src.SourceName + " | " + common_var.Lang.Str(common_const.phStartVariableNotFound) + " \"" + src.BeginName + "\"! (SourcesDoneAndRegData)"), true);
                                continue;
                            }

                            step = 4;
                            DateTime beginTime = (DateTime)begVar.ValueObject;
                            step = 5;
                            // Заполняем таблицу, автоматическая синхронизация колонок с данными в функциях доступа
                            src.MakeTableByChange(beginTime);
                            step = 6;
                            break;

                        case common_const.ST_MESSAGES:   // плановые остановки
                            break;

                        default:
                            common_var.Log.WriteStr((src.SourceName + " | " + common_var.Lang.Str(common_const.phInvalidDataSourceType) + " = " + src.Periodic.ToString()), false);
                            break;
                    }
                    step = 7;
                    // Регистрируем источник данных на отчете
                    Report.RegData("Simple-Scada Base", src.SourceData);
                    step = 8;
                    common_var.Log.WriteStr(src.SourceName + " | " + common_var.Lang.Str(common_const.phDataRegisteredAndSynchronized), false);
                }
            }
            catch (Exception e)
            {
                throw new Exception("LoadSourceData.SourcesDoneAndRegData exception, source name = " + sourceNameForExceptionLog
                                                                    + ", step = " + step + ", msg = " + e.Message, e);
            }
        }

        /// <summary>
        /// Checks a block's source number. An out-of-range number or a null entry skips dataSize
        /// bytes in br and returns false. A zero dataSize is only logged as a hint and still
        /// returns true, so the caller proceeds with an empty block.
        /// </summary>
        bool CheckDataParamsForSource(ref BinaryReader br, out source src, int sourceNum, int linkNum, long dataSize)
        {
            byte step = 0;
            src = null;

            try
            {
                if (sourceNum >= this.SourceList.Count)
                {
                    common_var.Log.WriteStr("Source number " + sourceNum.ToString()
                                                             + " out of bounds! Link number = " + linkNum.ToString(), false);
                    step = 1;
                    br.BaseStream.Seek(dataSize, System.IO.SeekOrigin.Current);
                    step = 2;
                    return false;
                }

                src = this.SourceList[sourceNum];
                if (src == null)
                {
                    common_var.Log.WriteStr("Source with index " + sourceNum.ToString()
                                                                 + " not found! Link number = " + linkNum.ToString(), false);
                    step = 3;
                    br.BaseStream.Seek(dataSize, System.IO.SeekOrigin.Current);
                    step = 4;
                    return false;
                }

                if (dataSize == 0)  // если блок памяти не содержит данных
                {
                    common_var.Log.WriteStr(src.SourceName
                                            + " | HINT | No data for column with link number = " + linkNum.ToString(), false);
                }
            }
            catch (Exception e)
            {
                throw new Exception("CheckDataParamsForSource exception, step = " + step + ", msg = " + e.Message, e);
            }
            return true;
        }

        /// <summary>
        /// Reads the server's source data: SourcesInit first, then one block per memory stream,
        /// then SourcesDoneAndRegData. The finally block synchronizes the report dictionary and
        /// writes the invalid-block count even when reading throws.
        /// </summary>
        public void LoadSourceData(ref BinaryReader reader)
        {
            if (!SourcesInit())
            {
                return;
            }

            int invalidData = 0;
            try
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    // Each block is a separate memory stream; a null one is counted as invalid and
                    // reading moves on to the next.
                    BinaryReader br = common_var.ReadMemoryStream(ref reader);
                    if (br == null)
                    {
                        invalidData++;
                        continue;
                    }

                    // Block header: one-byte data version, Int32 source number, Int32 link number
                    // (the column index for non-message sources), Int64 data size; maxPos marks
                    // where this column's records end.
                    byte dbVer = br.ReadByte();
                    var sourceNum = br.ReadInt32();
                    var linkNum = br.ReadInt32();
                    var dataSize = br.ReadInt64();
                    long maxPos = br.BaseStream.Position + dataSize;

                    // Проверяем данные
                    if (CheckDataParamsForSource(ref br, out source src, sourceNum, linkNum, dataSize))
                    {
                        if (src.Periodic == common_const.ST_MESSAGES)  // Источник событий
                        {
                            link nullLink = null;
                            LoadDataForSource(dbVer, maxPos, ref br, ref src, ref nullLink);
                        }
                        else
                        {
                            // Поиск столбца для вставки данных
                            if (linkNum < src.SourceTable.Columns.Count)
                            {
                                var col = src.SourceTable.Columns[linkNum];
                                // A column's link is found by column name. Time columns have no
                                // link, so they are passed over without a log entry, while any
                                // other unlinked column is logged as possibly calculated.
                                var lnk = src.FindLinkByColumnName(col.ColumnName);
                                if (lnk != null)
                                {
                                    LoadDataForSource(dbVer, maxPos, ref br, ref src, ref lnk);
                                }
                                else if (col.ColumnName != "Время" && col.ColumnName != "Timestamp" && col.ColumnName != "Час")
                                {
                                    common_var.Log.WriteStr(src.SourceName + " | " + common_var.Lang.Str(common_const.phColumnLinkNotFound) + " \"" + col.ColumnName + "\"! " + common_var.Lang.Str(common_const.phPerhapsIsCalculatedColumn), false);
                                }
                            }
                        }
                    }
                }

                // register + sync
                SourcesDoneAndRegData();
            }
            finally
            {
                Report.Dictionary.Synchronize();
                if (invalidData > 0)
                {
                    common_var.Log.WriteStr("invalid data for source column! Count: " + invalidData.ToString(), false);
                }
                common_var.Log.WriteStr("---------------------------------", false);
            }
        }
    }
}
