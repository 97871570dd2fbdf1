/*
 * Builds the data a report needs for each of its data sources, requests the rows from a server on
 * the local machine over TCP, and then shapes the table that comes back. A source ties one report
 * data source to a DataTable (SourceTable inside SourceData) and to a list of link objects that
 * map report columns to project variables. GetQuery writes the description of the source and its
 * columns into a tcpclient request. FillTableByTime, MakeTableByChange and ClearEmptyRows then
 * pad, fill forward and trim the rows. Save and Load keep the same settings in a binary stream
 * whose optional fields depend on common_var.currentSummary. tcpclient builds each request in one
 * growing byte array between BeginSend and EndSend, and reads typed replies in BitConverter's byte
 * order.
 */
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ssclib
{
    /// <summary>
    /// Holds overrides for one request to one source. source.FindSourceParams matches them to a
    /// source by name and type.
    /// </summary>
    public class SourceParams
    {
        public string SourceName;
        public byte SourceType;
        public DateTime TimeFrom;
        public DateTime TimeTo;
        public Int64 Interval;
        public Int64 MsgGroupId;
        public byte MsgFilter;
        public string MsgFindText;

        /// <summary>
        /// Always writes the time range, then only the fields for the source type: the interval for
        /// ST_PERIODIC, and the message group, filter and search text for ST_MESSAGES. Other types
        /// add nothing. No field count is written, so the reader must branch on the same type to
        /// stay aligned.
        /// </summary>
        public void Save(ref tcpclient client)
        {
            client.Write(TimeFrom);
            client.Write(TimeTo);
            switch (SourceType)
            {
                case common_const.ST_PERIODIC:
                    client.Write(Interval);
                    break;
                	
				case common_const.ST_MESSAGES:
					client.Write(MsgGroupId);
					client.Write(MsgFilter);
					client.Write(MsgFindText);
                	break;
            }
        }
    }
    public class VarParams
    {
        public byte VarType;
        public string VarName;
        public string Value;
        public DateTime ValueDT;
    }

    /// <summary>
    /// Holds one report data source's settings, its table and its column links. GetStiDataSource
    /// dereferences Owner.Report with no null check, so Owner must be set before any method that
    /// reaches the report.
    /// </summary>
    public class source
    {
        #pragma warning disable 0169, 0219
        public report Owner;
        public string SourceName;
        public string BeginName;
        public string EndName;
        public string IntervalName;
        public int Layer;
        public int Combine;
        public byte Filter;
        public Int64 FilterVarID;
        public Int64 MsgGroupID;
        public int MsgType;
        public int Deviation;
        /// <summary>
        /// Holds the source type code. GetQuery sends it, and FindSourceParams compares it with
        /// SourceParams.SourceType.
        /// </summary>
        public byte Periodic;
        public byte EmptyRows;
        public List<link> LinkList;
        public DataSet SourceData;
        public DataTable SourceTable;
        public DataTable QualityTable;

        /// <summary>
        /// SourceData and SourceTable stay null here; Load creates them. Methods that touch the
        /// table therefore need a Load that returned true first.
        /// </summary>
        public source(
			report AOwner,
			string ASourceName,
			string ABegin,
			string AEnd,
			string AInterval,
			int ALayer,
			byte AType,
			int ACombine,
			Int64 AMsgGroupID,
			int AMsgType
		)
		{
			Owner = AOwner;
			SourceName = ASourceName;
			BeginName = ABegin;
			EndName = AEnd;
			IntervalName = AInterval;
			Layer = ALayer;
			Periodic = AType;
			Combine = ACombine;
			// -1 is the default Deviation, and Load keeps it when the stream is too old to carry
			// the field.
			Deviation = -1;
			EmptyRows = 0;
			LinkList = new List<link>(16);
			Filter = 0;
			// -1 is the default FilterVarID; like Deviation, Load overwrites it only for newer
			// streams.
			FilterVarID = -1;
			MsgGroupID = AMsgGroupID;
			MsgType = AMsgType;
		}

        /// <summary>
        /// Drops table columns whose names no longer appear in the report data source, keeping the
        /// order of the rest. The index grows only when a column is kept, because Remove shifts
        /// later columns down. For example, with columns A, B and C where B is gone, i stays 1
        /// after B is removed and then checks C.
        /// </summary>
        public void SynchronizeTables()
        {
            StiDataSource dataSource = GetStiDataSource();
			if (dataSource == null) return;
            if (SourceTable.Columns.Count <= 0) return;
			for (int i = 0; i < SourceTable.Columns.Count;)
            {
				DataColumn column = SourceTable.Columns[i];
				if (dataSource.Columns[column.ColumnName] == null)
				    SourceTable.Columns.Remove(column);
				else
				    i++;
			}
        }

        /// <summary>
        /// Renames the data store entry, the report data source, the table and the data set, then
        /// resynchronizes the report dictionary. It returns true at once when the name is
        /// unchanged. It returns false when there is no owner or data source, or when any step
        /// throws; renames made before the throw stay applied.
        /// </summary>
        public bool Rename(string ANewName)
        {
            if (ANewName == SourceName) return true;
            if (Owner == null) return false;
            StiDataSource source = GetStiDataSource();
            if (source == null) return false;
            try
            {
                // The data store entry is looked up under the old name, so this lookup must run
                // before SourceName is overwritten below.
                Stimulsoft.Report.Dictionary.StiData data = Owner.Report.Dictionary.DataStore["Simple-Scada Base." + SourceName];
                if (data != null)
                {
                    data.Alias = "Simple-Scada Base";
                    data.Name = "Simple-Scada Base." + ANewName;
                }
                (source as StiDataStoreSource).NameInSource = "Simple-Scada Base." + ANewName;
                source.Name = ANewName;
                source.Alias = ANewName;
                SourceTable.TableName = ANewName;
                SourceData.DataSetName = ANewName;
                SourceName = ANewName;
                Owner.Report.Dictionary.Synchronize();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a link that shares this source's Owner and appends it without checking for
        /// duplicates. The next overload does the same for a variable object.
        /// </summary>
        public link AddLink(long AProjectVarID, string AColumnName, bool ADynamic)
        {
            link newLink = new link(Owner, AProjectVarID, AColumnName, ADynamic);
            LinkList.Add(newLink);
            return newLink;
        }

        public link AddLink(variable AProjectVar, string AColumnName, bool ADynamic)
        {
            link newLink = new link(Owner, AProjectVar, AColumnName, ADynamic);
            LinkList.Add(newLink);
            return newLink;
        }

        /// <summary>
        /// Appends an existing link as it is, with no duplicate check. Load uses this for links
        /// read from the stream.
        /// </summary>
        public void AddLink(ref link ALink)
        {
            LinkList.Add(ALink);
        }

        /// <summary>
        /// Returns the first list entry for which the link type's != operator is false against
        /// ALink. It returns null when nothing matches or the list is empty.
        /// </summary>
        public link FindLink(ref link ALink)
        {
            int index = 0;
            link result;
            while (true)
            {
                if (index < LinkList.Count)
                {
                    link current = LinkList[index];
                    if (current != ALink)
                    {
                        index++;
                        continue;
                    }
                    result = current;
                    break;
                }
                result = null;
                break;
            }
            return result;
        }

        /// <summary>
        /// Removes only the first entry that matches ALink under the same != test and then stops,
        /// so any further matches stay in the list.
        /// </summary>
        public void DeleteLink(ref link ALink)
        {
            int index = 0;
            while (index < LinkList.Count)
            {
                link current = LinkList[index];
                if (current != ALink)
                {
                    index++;
                    continue;
                }
                LinkList.Remove(current);
                break;
            }
        }

        /// <summary>
        /// Drops links whose ReportVarName is no longer a column of the report data source. When
        /// the data source itself is missing, every link goes. RemoveAt leaves i unchanged, so the
        /// element that shifted into place is checked next.
        /// </summary>
        public void DeleteBadLinks()
        {
            StiDataSource dataSource = GetStiDataSource();
            if (dataSource == null)
            {
                LinkList.Clear();
            }
            else
            {
                var i = 0;
                while (i < LinkList.Count)
                {
                    link current = LinkList[i];
                    if (dataSource.Columns[current.ReportVarName] != null)
                        i++;
                    else
                        LinkList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Compares with string.Compare and ignoreCase true, so "Value" finds a link named "VALUE".
        /// It returns the first match, or null for an empty list or no match.
        /// </summary>
        public link FindLinkByColumnName(string AColumnName)
        {
            link result;
            if (LinkList.Count > 0)
            {
                var i = 0;
                while (true)
                {
                    if (i < LinkList.Count)
                    {
                        if (string.Compare(LinkList[i].ReportVarName, AColumnName, true) != 0)
                        {
                            i++;
                            continue;
                        }
                        result = LinkList[i];
                        break;
                    }
                    result = null;
                    break;
                }
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Callers treat a null result as "this source is not in the report".
        /// </summary>
        public StiDataSource GetStiDataSource()
        {
            return Owner.Report.DataSources[SourceName];
        }

        /// <summary>
        /// Matches on the name, ignoring case and surrounding spaces, and also requires SourceType
        /// to equal Periodic. For example, an entry " Flow " with type 1 matches a source named
        /// "flow" whose Periodic is 1. The result is the first match, or null for a null list or no
        /// match.
        /// </summary>
        public SourceParams FindSourceParams(List<SourceParams> paramsList)
		{
			if (paramsList == null)
				return null;

			string s = SourceName.ToLower().Trim();
			for (int i = 0; i < paramsList.Count; i++)
			{
				if (paramsList[i].SourceName.ToLower().Trim() == s && paramsList[i].SourceType == Periodic)
					return paramsList[i];
			}
			return null;
		}

        /// <summary>
        /// Appends this source to a pending request, so it must be called between BeginSend and
        /// EndSend. When the report has no such data source, it only writes a log line and adds no
        /// bytes for this source.
        /// </summary>
        public void GetQuery(ref tcpclient AClient, List<SourceParams> paramsList)
        {
            StiDataSource source = GetStiDataSource();
            if (source == null)
            {
                common_var.Log.WriteStr(SourceName + " | " + common_var.Lang.Str(common_const.phSourceNotFoundInReport), false);
            }
            else
            {
                AClient.Write(SourceName);
                AClient.Write(BeginName);
                AClient.Write(EndName);
                AClient.Write(IntervalName);
                AClient.Write(Layer);
                AClient.Write(Periodic);
                AClient.Write(Filter);
                AClient.Write(FilterVarID);
                AClient.Write(MsgGroupID);
                AClient.Write(MsgType);

                var paramsToApply = FindSourceParams(paramsList);
                // This flag comes before the optional SourceParams block, so the reader knows
                // whether Save's fields follow.
                AClient.Write(paramsToApply != null);
                paramsToApply?.Save(ref AClient);

                // The count includes calculated columns. Each column is written as a flag, then
                // either the link's own query column or just the column name.
                AClient.Write(source.Columns.Count);
                int colNum = 0;
                for (int i = 0; i < source.Columns.Count; i++)
                {
                    StiDataColumn column = source.Columns[i];
                    link columnLink = FindLinkByColumnName(column.Name);
                    AClient.Write(columnLink != null);
                    if (columnLink != null)
                    {
                        columnLink.GetQueryColumn(colNum, ref AClient);
                    }
                    else
                    {
                        AClient.Write(column.Name);
                    }
                    // colNum counts only non-calculated columns, matching the table columns Load
                    // creates. For columns Time, Calc and Value: Time is given 0, a linked Calc is
                    // given 1 without advancing the count, and Value is also given 1.
                    if (!(column is StiCalcDataColumn))
                    {
                        colNum++;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the table's rows with a grid of timestamps from AFrom to ATo: one row per
        /// AInterval seconds, or one per calendar month when AInterval is -1. Both ends are first
        /// clamped to the current time. A range under 10 seconds or over 3650 days is only logged,
        /// and the existing rows stay untouched.
        /// </summary>
        public void FillTableByTime(ref source ASource, DateTime AFrom, DateTime ATo, Int64 AInterval)
        {
            DateTime from = AFrom;
            if (from > DateTime.Now)
            {
                from = DateTime.Now;
                common_var.Log.WriteStr(ASource.SourceName + " | " + common_var.Lang.Str(common_const.phStartTimeCannotBeGreater), false);
            }
            if (ATo > DateTime.Now)
            {
                ATo = DateTime.Now;
                common_var.Log.WriteStr(ASource.SourceName + " | " + common_var.Lang.Str(common_const.phEndTimeCannotBeGreater), false);
            }
            TimeSpan span = ATo - from;
            double totalSeconds = span.TotalSeconds;
            double totalDays = span.TotalDays;
            string fromText = $"{from:dd.MM.yyy HH:mm:ss.fff}";
            string toText = $"{ATo:dd.MM.yyy HH:mm:ss.fff}";
            // For example, a 5-second range writes the "too small" message and returns before the
            // table is cleared.
            if ((totalSeconds < 10.0) || (totalDays > 3650.0))
            {
                common_var.Log.WriteStr(ASource.SourceName + " | " + common_var.Lang.Str(common_const.phTimeRangeTooSmall) + ": " + totalSeconds.ToString() + " " + common_var.Lang.Str(common_const.phSecFrom) + " " + fromText + " " + common_var.Lang.Str(common_const.phTo) + " " + toText, false);
            }
            else
            {
                // The table is cleared before the time column is looked up, so a missing time
                // column leaves the table empty.
                SourceTable.Clear();
                int index = common_var.FindTimeColumnIndex(SourceTable, "Время", true);
                if (index == -1)
                {
                    common_var.Log.WriteStr(ASource.SourceName + " | " + common_var.Lang.Str(common_const.phTimestampColumnNotFoundInSource), false);
                    SourceTable.AcceptChanges();
                }
                else
                {
                    for (DateTime rowTime = from; rowTime < ATo;)
                    {
                        DataRow row = SourceTable.NewRow();
                        SourceTable.Rows.Add(row);
                        if (AInterval != -1L)
                        {
                            // Each row stores the end of its step. From 10:00 with interval 60 and
                            // ATo 10:02:30, the rows are 10:01, 10:02 and 10:03, so the last row
                            // can pass ATo.
                            rowTime = rowTime.AddSeconds(AInterval);
                            row[index] = rowTime;
                        }
                        else
                        {
                            // In monthly mode, rowTime jumps to midnight on the first day of the
                            // next month, and monthEnd is the last millisecond of the month just
                            // left. From 15 Mar 10:00 to 10 May, the rows are 15 Mar 10:00 (still
                            // from's month), 30 Apr 23:59:59.999, and then 10 May, because 31
                            // May's end is past ATo.
                            DateTime nextMonth = rowTime.AddMonths(1);
                            TimeSpan toMonthStart = new DateTime(nextMonth.Year, nextMonth.Month, 1) - rowTime;
                            rowTime = rowTime.AddMilliseconds(toMonthStart.TotalMilliseconds);
                            DateTime monthEnd = rowTime.AddMilliseconds(-1.0);
                            if ((monthEnd.Month == from.Month) && (monthEnd.Year == from.Year))
                            {
                                row[index] = from;
                            }
                            else if (monthEnd > ATo)
                            {
                                row[index] = ATo;
                            }
                            else
                            {
                                row[index] = monthEnd;
                            }
                        }
                    }
                    // AcceptChanges marks every new row, timestamp included, as Unchanged. A row
                    // keeps that state until a value is written into it, and Unchanged is the
                    // state ClearEmptyRows deletes.
                    SourceTable.AcceptChanges();
                    common_var.Log.WriteStr(ASource.SourceName + " | " + common_var.Lang.Str(common_const.phSplitIntoLines) + " " + fromText + " " + common_var.Lang.Str(common_const.phTo) + " " + toText + ". " + common_var.Lang.Str(common_const.phInterval) + ": " + AInterval.ToString() + " " + common_var.Lang.Str(common_const.phSecTotalLines) + ": " + SourceTable.Rows.Count.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Removes rows from the front of the table until the first row that is kept, so it relies
        /// on rows being in time order. With rows 9:00, 10:00 and 11:00 and AFrom 10:00, periodic
        /// mode leaves only 11:00; otherwise 10:00 and 11:00 both stay.
        /// </summary>
        public void DeleteOutdated(DateTime AFrom, bool APeriodic)
        {
            if (SourceTable.Rows.Count != 0)
            {
                if (SourceTable.Columns.Count >= 1)
                {
                    int index = common_var.FindTimeColumnIndex(SourceTable, "Время", true);
                    if (index != -1)
                    {
                        if (SourceTable.Columns[index].DataType == typeof(DateTime))
                        {
                            int i = 0;
                            while (i < SourceTable.Rows.Count)
                            {
                                DataRow row = SourceTable.Rows[i];
                                // Each scanned row needs a non-null time value, because the cast
                                // is unconditional.
                                DateTime time = (DateTime)row[index];
                                if (APeriodic)
                                {
                                    if (time > AFrom) break;
                                    // Removing row 0 shifts the next row into index 0, so i never
                                    // grows in this loop.
                                    SourceTable.Rows.Remove(row);
                                }
                                else
                                {
                                    if (time >= AFrom) break;
                                    SourceTable.Rows.Remove(row);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Thins the table to rows where some compared column changed since the last kept values.
        /// Compared columns are those whose link is Active, leaving out the time column. prevRow
        /// starts as a copy of row 0, so for active values 1, 1, 2, 2 only the third row stays.
        /// </summary>
        private void DeleteInactive()
        {
            if (SourceTable.Rows.Count != 0)
            {
                if (SourceTable.Columns.Count > 1)
                {
                    int index = common_var.FindTimeColumnIndex(SourceTable, "Время", true);
                    if (index == -1)
                    {
                        common_var.Log.WriteStr(common_var.Lang.Str(common_const.phTimestampColumnWasNotFoundInactiveRows), false);
                    }
                    else
                    {
                        var activeCount = 0;
                        bool[] activeColumns = new bool[SourceTable.Columns.Count];
                        for (int j = 0; j < SourceTable.Columns.Count; j++)
                        {
                            DataColumn column = SourceTable.Columns[j];
                            link link = FindLinkByColumnName(column.ColumnName);
                            if (link == null)
                            {
                                activeColumns[j] = false;
                                activeCount++;
                            }
                            else
                            {
                                activeColumns[j] = link.Active;
                                if (link.Active)
                                {
                                    activeCount++;
                                }
                            }
                        }
                        // Filtering runs only when at least one column counts as inactive. When
                        // every column counts as active, all rows stay.
                        if (activeCount != SourceTable.Columns.Count)
                        {
                            DataRow prevRow = SourceTable.NewRow();
                            for (int j = 0; j < SourceTable.Columns.Count; j++)
                            {
                                if (j != index)
                                {
                                    prevRow[j] = SourceTable.Rows[0][j];
                                }
                            }
                            var i = 0;
                            while (i < SourceTable.Rows.Count)
                            {
                                bool unchanged = true;
                                DataRow curRow = SourceTable.Rows[i];
                                for (int j = 0; j < SourceTable.Columns.Count; j++)
                                {
                                    if ((j != index) && activeColumns[j])
                                    {
                                        // Values are compared as text, so a DBNull cell counts as
                                        // "" and equal boxed values of any type match.
                                        if (prevRow[j].ToString() != curRow[j].ToString())
                                        {
                                            unchanged = false;
                                            prevRow[j] = curRow[j];
                                        }
                                    }
                                }
                                if (unchanged)
                                {
                                    // Remove shifts the next row into index i, so i grows only for
                                    // rows that are kept.
                                    SourceTable.Rows.Remove(curRow);
                                }
                                else
                                {
                                    i++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills each empty cell with the last value seen in its column, then drops rows before
        /// AFrom and removes unchanged rows. A column holding 3, null, null, 7 becomes 3, 3, 3, 7.
        /// Filling runs before the trimming, so rows kept from AFrom onward carry values from
        /// earlier, removed rows.
        /// </summary>
        public void MakeTableByChange(DateTime AFrom)
        {
            if (SourceTable.Rows.Count != 0)
            {
                if (SourceTable.Columns.Count > 1)
                {
                    int index = common_var.FindTimeColumnIndex(SourceTable, "Время", true);
                    if (index != -1)
                    {
                        if (SourceTable.Columns[index].DataType == typeof(DateTime))
                        {
                            DateTime[] timeArray = new DateTime[SourceTable.Columns.Count];
                            for (int j = 0; j < SourceTable.Columns.Count; j++)
                            {
                                timeArray[j] = DateTime.MinValue;
                            }
                            DataRow prevRow = SourceTable.NewRow();
                            for (int j = 0; j < SourceTable.Columns.Count; j++)
                            {
                                if (j != index)
                                {
                                    prevRow[j] = SourceTable.Rows[0][j];
                                }
                            }
                            for (int i = 0; i < SourceTable.Rows.Count; i++)
                            {
                                DataRow curRow = SourceTable.Rows[i];
                                for (int j = 0; j < SourceTable.Columns.Count; j++)
                                {
                                    if (j != index)
                                    {
                                        if (curRow[j] == DBNull.Value)
                                        {
                                            curRow[j] = prevRow[j];
                                        }
                                        else
                                        {
                                            prevRow[j] = curRow[j];
                                            timeArray[j] = (DateTime)curRow[index];
                                        }
                                    }
                                }
                            }
                            // Passing false keeps a row whose time equals AFrom exactly.
                            DeleteOutdated(AFrom, false);
                            DeleteInactive();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes rows whose RowState is still Unchanged: every such row under ERA_TRIM_ALL, or
        /// only the runs at the start and end under ERA_TRIM_BEGINEND. Nothing happens for
        /// ERA_NO_DELETE, for a table with exactly one column, or for a table with no rows.
        /// </summary>
        public void ClearEmptyRows(ref source ASource, byte ATrimType)
        {
            if (ATrimType != common_const.ERA_NO_DELETE)
            {
                if (SourceTable.Columns.Count != 1)
                {
                    if (SourceTable.Rows.Count > 0)
                    {
                        string modeText = "";
                        var removed = 0;
                        if (ATrimType == common_const.ERA_TRIM_ALL)
                        {
                            modeText = "(" + common_var.Lang.Str(common_const.phAll).ToLower() + ")";
                            for (int i = 0; i < SourceTable.Rows.Count; i++)
                            {
                                DataRow row = SourceTable.Rows[i];
                                if (row.RowState == DataRowState.Unchanged)
                                {
                                    // Delete only marks an Unchanged row as Deleted and leaves it
                                    // in Rows until AcceptChanges, so the loop indices stay valid
                                    // while deleting.
                                    row.Delete();
                                    removed++;
                                }
                            }
                        }
                        else if (ATrimType == common_const.ERA_TRIM_BEGINEND)
                        {
                            modeText = "(" + common_var.Lang.Str(common_const.phAtTheEdges).ToLower() + ")";
                            for (int i = 0; i < SourceTable.Rows.Count; i++)
                            {
                                DataRow row = SourceTable.Rows[i];
                                if (row.RowState != DataRowState.Unchanged) break;
                                row.Delete();
                                removed++;
                            }
                            // This scan goes backward from the last row. A row the forward scan
                            // already marked Deleted is not Unchanged, so it stops this scan.
                            for (int i = SourceTable.Rows.Count - 1; i > 0; i--)
                            {
                                DataRow row = SourceTable.Rows[i];
                                if (row.RowState != DataRowState.Unchanged) break;
                                row.Delete();
                                removed++;
                            }
                        }
                        // Here the rows marked Deleted actually leave the table, so the row count
                        // in the log is the count that remains.
                        SourceTable.AcceptChanges();
                        common_var.Log.WriteStr(ASource.SourceName + " | " + common_var.Lang.Str(common_const.phDeletedBlankLines) + " " + modeText + ". " + common_var.Lang.Str(common_const.phRemoved) + ": " + removed.ToString() + " " + common_var.Lang.Str(common_const.phLinesLeft) + " " + SourceTable.Rows.Count.ToString(), false);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the settings in the fixed order Load reads them. Then, for each table column, it
        /// writes the name and the linkCode extended property ("" when that is absent), and finally
        /// each link's own Save output. It needs SourceTable, so Load must have created the table.
        /// </summary>
        public void Save(ref BinaryWriter AWriter)
        {
            common_var.WriteStr(ref AWriter, SourceName);
            common_var.WriteStr(ref AWriter, BeginName);
            common_var.WriteStr(ref AWriter, EndName);
            common_var.WriteStr(ref AWriter, IntervalName);
            AWriter.Write(Layer);
            AWriter.Write(Periodic);
            AWriter.Write(Deviation);
            AWriter.Write(Combine);
            AWriter.Write(Filter);
            AWriter.Write(FilterVarID);
            AWriter.Write(MsgGroupID);
            AWriter.Write(MsgType);
            AWriter.Write(EmptyRows);
            AWriter.Write(SourceTable.Columns.Count);
            for (int i = 0; i < SourceTable.Columns.Count; i++)
            {
                DataColumn column = SourceTable.Columns[i];
                object linkCode = column.ExtendedProperties["linkCode"];
                string strLinkCode = "";
                if (linkCode != null)
                {
                    strLinkCode = linkCode.ToString();
                }
                common_var.WriteStr(ref AWriter, column.ColumnName);
                common_var.WriteStr(ref AWriter, strLinkCode);
            }
            int count = LinkList.Count;
            AWriter.Write(count);
            for (int i = 0; i < count; i++)
            {
                LinkList[i].Save(ref AWriter);
            }
        }

        /// <summary>
        /// Reads the fields in Save's order. Deviation, then Combine/Filter/FilterVarID, then
        /// MsgGroupID/MsgType and EmptyRows are read only when common_var.currentSummary exceeds
        /// the listed thresholds; otherwise the constructor's defaults stay. It returns false when
        /// the report has no data source of the loaded name, having read only the header fields.
        /// </summary>
        public bool Load(ref BinaryReader AReader)
        {
            SourceName = common_var.ReadStr(ref AReader);
            BeginName = common_var.ReadStr(ref AReader);
            EndName = common_var.ReadStr(ref AReader);
            IntervalName = common_var.ReadStr(ref AReader);
            Layer = AReader.ReadInt32();
            Periodic = AReader.ReadByte();
            if (common_var.currentSummary > 2200005)
            {
                Deviation = AReader.ReadInt32();
                if (common_var.currentSummary > 2305003)
                {
                    Combine = AReader.ReadInt32();
                    Filter = AReader.ReadByte();
                    FilterVarID = AReader.ReadInt64();
                }
                if (common_var.currentSummary > 2603004)
                {
                    MsgGroupID = AReader.ReadInt64();
                    MsgType = AReader.ReadInt32();
                }
                EmptyRows = AReader.ReadByte();
            }
            StiDataSource dataSource = Owner.Report.DataSources[SourceName];
            if (dataSource == null)
            {
                return false;
            }
            // Rebuilds the table from the report data source's non-calculated columns. Nullable<T>
            // types are unwrapped to T, because DataColumn does not accept Nullable types.
            SourceData = new DataSet(dataSource.Name);
            SourceTable = new DataTable(dataSource.Name);
            for (int i = 0; i < dataSource.Columns.Count; i++)
            {
                StiDataColumn column = dataSource.Columns[i];
                if (!(column is StiCalcDataColumn))
                {
                    Type type = Nullable.GetUnderlyingType(column.Type);
                    if (type == null)
                    {
                        type = column.Type;
                    }
                    SourceTable.Columns.Add(new DataColumn(column.Name, type));
                }
            }
            if (common_var.currentSummary > 2603004)
            {
                int codeCount = AReader.ReadInt32();
                for (int j = 0; j < codeCount; j++)
                {
                    string columnName = common_var.ReadStr(ref AReader);
                    string linkCode = common_var.ReadStr(ref AReader);
                    DataColumn column = SourceTable.Columns[columnName];
                    // A code is applied only to a column that exists, only when the code is not
                    // empty, and only when the column has no code yet. Pairs for unknown columns
                    // are still read, which keeps the stream aligned.
                    if ((column != null) && ((linkCode != "") && (column.ExtendedProperties["linkCode"] == null)))
                    {
                        column.ExtendedProperties.Add("linkCode", linkCode);
                    }
                }
            }
            SourceData.Tables.Add(SourceTable);
            int linkCount = AReader.ReadInt32();
            for (int i = 0; i < linkCount; i++)
            {
                link link = new link(Owner, -1L, "", false);
                link.Load(ref AReader);
                int columnIndex = dataSource.GetColumnIndex(link.ReportVarName);
                // Every link is read in full, but it is kept only when it has a project variable
                // ID and its column exists in the report data source.
                if ((link.ProjectVarID != -1) && (columnIndex != -1))
                {
                    AddLink(ref link);
                }
            }
            // Streams at or below this threshold carry no column codes, so the time column found
            // here gets the code "colTimestamp".
            if (common_var.currentSummary <= 2603004)
            {
                DataColumn timeColumn = common_var.FindTimeColumn(SourceTable, "Время", true);
                if ((timeColumn != null) && !timeColumn.ExtendedProperties.ContainsKey("linkCode"))
                {
                    timeColumn.ExtendedProperties.Add("linkCode", "colTimestamp");
                }
            }
            return true;
        }
    }

    public class variable
    {
        public string Name;
        public Int64 ID;
        public int DataType;
        public bool Outer;
        public byte ArchivingType;
        public string Description;
        public byte TrendDrawType;

        public variable(string AName, Int64 AID)
        {
            Name = AName;
            ID = AID;
        }

        /// <summary>
        /// With AForSource true, every numeric type except DT_INT64 maps to Double. Otherwise each
        /// DT_ code maps to its own CLR type, and unknown codes map to string. For example, DT_WORD
        /// gives Double for a source and UInt16 otherwise.
        /// </summary>
        public Type GetCType(bool AForSource)
        {
            if (AForSource)
            {
                switch(DataType)
                {
                    case common_const.DT_BYTE:
                    case common_const.DT_WORD:
                    case common_const.DT_SHORTINT:
                    case common_const.DT_SMALLINT:
                    case common_const.DT_INTEGER:
                    case common_const.DT_LONGWORD:
                    case common_const.DT_SINGLE:
                    case common_const.DT_DOUBLE:
                        return typeof(Double);
                }
            }
            switch(DataType)
            {
                case common_const.DT_BOOLEAN:
                    return typeof(Boolean);
                case common_const.DT_BYTE:
                    return typeof(Byte);
                case common_const.DT_WORD:
                    return typeof(UInt16);
                case common_const.DT_SHORTINT:
                    return typeof(SByte);
                case common_const.DT_SMALLINT:
                    return typeof(Int16);
                case common_const.DT_LONGWORD:
                    return typeof(UInt32);
                case common_const.DT_INTEGER:
                    return typeof(Int32);
                case common_const.DT_INT64:
                    return typeof(Int64);
                case common_const.DT_SINGLE:
                    return typeof(Single);
                case common_const.DT_DOUBLE:
                    return typeof(Double);
                case common_const.DT_STRING:
                    return typeof(string);
                case common_const.DT_DATETIME:
                    return typeof(DateTime);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Reads only the type attributes, in this fixed order. Name and ID come from the
        /// constructor, and Description is read with ReadStrUnicode rather than ReadStr.
        /// </summary>
        public void Load(ref BinaryReader AReader)
		{
			DataType = AReader.ReadInt32();
			Outer = AReader.ReadBoolean();
			ArchivingType = AReader.ReadByte();
			Description = common_var.ReadStrUnicode(ref AReader);
			TrendDrawType = AReader.ReadByte();
		}
	}

    public class tcpclient
    {
        private Socket FSocket;
        private int FPort;
        private byte[] FSendQuery;
        private int FSendQuerySize;
        private int FQuerySizePos;

        /// <summary>
        /// Timeouts are in milliseconds: 10 s for receiving and 5 s for sending by default. Both
        /// socket buffers are 32 KB.
        /// </summary>
        public tcpclient(int APort, int AReceive = 10000, int ASend = 5000)
        {
            FPort = APort;
            FSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
            {
                ReceiveTimeout = AReceive,
                SendTimeout = ASend,
                ReceiveBufferSize = 32 * 1024,
                SendBufferSize = 32 * 1024
            };
        }

        /// <summary>
        /// Connects only to the loopback address. Every exception is turned into an operationResult
        /// with Error set instead of being thrown.
        /// </summary>
        public operationResult Connect()
        {
            operationResult result = new operationResult();
            IPEndPoint point = new IPEndPoint(IPAddress.Parse("127.0.0.1"), FPort);
            try
            {
                FSocket.Connect(point);
                return result;
            }
            catch(ArgumentNullException ex)
            {
                result.setError("ArgumentNullException while trying to Connect: " + ex.Message);
                return result;
            }
            catch(SocketException ex)
            {
                result.setError("SocketException while trying to Connect: " + ex.Message);
                return result;
            }
            catch(Exception ex)
            {
                result.setError("Unknown exception while trying to Connect: " + ex.Message);
                return result;
            }
        }

        /// <summary>
        /// A reply is an Int32 length followed by that many bytes, and the first two payload bytes
        /// are read as the Code. A zero-length reply leaves Data null and Code 0. Any exception,
        /// including an early close, sets Error.
        /// </summary>
        public operationResult GetAnswer()
        {
            var result = new operationResult();
            try
            {
                result.Data = ReadMemoryStream();
                if (result.Data != null)
                {
                    result.Code = result.Data.ReadUInt16();
                }
            }
            catch(Exception ex)
            {
                result.setError("Get answer error: " + ex.Message);
            }
            return result;
        }

        public bool Connected()
        {
            return FSocket.Connected;
        }

        #region Read
        // Receives until data is full; a closed connection leaves the rest as zeros.
        private void ReceiveAll(byte[] data)
        {
            int total = 0;
            while (total < data.Length)
            {
                int bytesRecv = FSocket.Receive(data, total, data.Length - total, SocketFlags.None);
                if (bytesRecv == 0)
                {
                    break;
                }
                total += bytesRecv;
            }
        }

        /// <summary>
        /// Any nonzero byte reads as true.
        /// </summary>
        public bool ReadBool()
        {
            byte[] data = new byte[1];
            ReceiveAll(data);
            return BitConverter.ToBoolean(data, 0);
        }

        public byte ReadByte()
        {
            byte[] data = new byte[1];
            ReceiveAll(data);
            return data[0];
        }

        public UInt16 ReadUInt16()
        {
            byte[] data = new byte[2];
            ReceiveAll(data);
            return BitConverter.ToUInt16(data, 0);
        }

        public Int32 ReadInt32()
        {
            byte[] data = new byte[4];
            ReceiveAll(data);
            return BitConverter.ToInt32(data, 0);
        }

        public UInt32 ReadUInt32()
        {
            byte[] data = new byte[4];
            ReceiveAll(data);
            return BitConverter.ToUInt32(data, 0);
        }

        public Int64 ReadInt64()
        {
            byte[] data = new byte[8];
            ReceiveAll(data);
            return BitConverter.ToInt64(data, 0);
        }

        /// <summary>
        /// Numbers arrive as text after a UInt16 length. A comma is accepted as the decimal point
        /// and the text is parsed with the invariant culture, so "3,5" gives 3.5. A zero length
        /// gives 0.
        /// </summary>
        public double ReadDouble()
        {
            UInt16 dataSize = ReadUInt16();
            if (dataSize > 0)
            {
                byte[] data = new byte[dataSize];
                ReceiveAll(data);
                string str = Encoding.UTF8.GetString(data);
                return double.Parse(str.Replace(',', '.'), CultureInfo.InvariantCulture);
            }
            return 0;
        }

        /// <summary>
        /// Expects an Int32 length followed by UTF-8 bytes. A length of zero or less returns "" and
        /// reads nothing more.
        /// </summary>
        public string ReadStr()
        {
            var length = ReadInt32();
            if (length > 0)
            {
                byte[] data = new byte[length];
                ReceiveAll(data);
                return Encoding.UTF8.GetString(data);
            }
            return "";
        }

        /// <summary>
        /// The date travels as an OLE Automation date in the text form ReadDouble reads.
        /// </summary>
        public DateTime ReadDateTime()
        {
            double dateValue = ReadDouble();
            return DateTime.FromOADate(dateValue);
        }

        /// <summary>
        /// Reads in chunks of at most 2048 bytes and never more than remain, so no bytes of the
        /// next message are consumed. Unlike ReceiveAll, an early close throws
        /// EndOfStreamException. A length of zero or less returns null.
        /// </summary>
        public BinaryReader ReadMemoryStream()
        {
            Int32 dataSize = ReadInt32();
            if (dataSize > 0)
            {
                int total = 0;
                MemoryStream result = new MemoryStream();
                while (total < dataSize)
                {
                    byte[] data = new byte[2048];
                    int bytesRecv = FSocket.Receive(data, Math.Min(data.Length, dataSize - total), SocketFlags.None);
                    if (bytesRecv == 0)
                    {
                        throw new EndOfStreamException();
                    }
                    result.Write(data, 0, bytesRecv);
                    total += bytesRecv;
                }
                result.Position = 0;
                return new BinaryReader(result);
            }
            return null;
        }
        #endregion

        #region Write
        /// <summary>
        /// Each Write overload grows FSendQuery by exactly the value's size and copies the value's
        /// bytes to the old end. FSendQuerySize always equals the array length.
        /// </summary>
        public void Write(bool value)
        {
            byte[] arr = BitConverter.GetBytes(value);
            int newSize = FSendQuerySize + 1;
            Array.Resize<byte>(ref FSendQuery, newSize);
            Array.Copy(arr, 0, FSendQuery, FSendQuerySize, arr.Length);
            FSendQuerySize = newSize;
        }

        public void Write(byte value)
        {
            byte[] arr = new byte[1];
            arr[0] = value;
            int newSize = FSendQuerySize + 1;
            Array.Resize<byte>(ref FSendQuery, newSize);
            Array.Copy(arr, 0, FSendQuery, FSendQuerySize, arr.Length);
            FSendQuerySize = newSize;
        }

        public void Write(UInt16 value)
        {
            byte[] arr = BitConverter.GetBytes(value);
            int newSize = FSendQuerySize + 2;
            Array.Resize<byte>(ref FSendQuery, newSize);
            Array.Copy(arr, 0, FSendQuery, FSendQuerySize, arr.Length);
            FSendQuerySize = newSize;
        }

        public void Write(Int32 value)
        {
            byte[] dataInt32Array = BitConverter.GetBytes(value);
            int newSize = FSendQuerySize + 4;
            Array.Resize<byte>(ref FSendQuery, newSize);
            Array.Copy(dataInt32Array, 0, FSendQuery, FSendQuerySize, dataInt32Array.Length);
            FSendQuerySize = newSize;
        }

        public void Write(UInt32 value)
        {
            byte[] dataInt32Array = BitConverter.GetBytes(value);
            int newSize = FSendQuerySize + 4;
            Array.Resize<byte>(ref FSendQuery, newSize);
            Array.Copy(dataInt32Array, 0, FSendQuery, FSendQuerySize, dataInt32Array.Length);
            FSendQuerySize = newSize;
        }

        public void Write(Int64 value)
        {
            byte[] arr = BitConverter.GetBytes(value);
            int newSize = FSendQuerySize + 8;
            Array.Resize<byte>(ref FSendQuery, newSize);
            Array.Copy(arr, 0, FSendQuery, FSendQuerySize, arr.Length);
            FSendQuerySize = newSize;
        }

        /// <summary>
        /// Formats with up to ten decimals in the current culture and ASCII text, with a one-byte
        /// length first. Under a comma culture 2.5 is sent as "2,5", which ReadDouble also accepts.
        /// </summary>
        public void Write(double value)
        {
            string str = value.ToString("0.##########");
            byte[] strData = Encoding.ASCII.GetBytes(str);
            byte dataSize = (byte)strData.Length;
            this.Write(dataSize);
            int newSize = FSendQuerySize + dataSize;
            Array.Resize<byte>(ref FSendQuery, newSize);
            Array.Copy(strData, 0, FSendQuery, FSendQuerySize, dataSize);
            FSendQuerySize = newSize;
        }

        public void Write(string value)
        {
            byte[] strData = Encoding.UTF8.GetBytes(value);
            Write(ref strData);
        }

        /// <summary>
        /// Sent as an OLE Automation date through Write(double), so ten decimals of a day limit
        /// precision to about 9 microseconds.
        /// </summary>
        public void Write(DateTime value)
        {
            Double dateValue = value.ToOADate();
            Write(dateValue);
        }

        public void Write(ref MemoryStream value)
        {
            byte[] bytes = value.ToArray();
            Write(ref bytes);
        }

        /// <summary>
        /// Writes an Int32 length and then the raw bytes, the layout ReadStr reads back.
        /// </summary>
        public void Write(ref byte[] bytes)
        {
            int dataSize = bytes.Length;
            Write(dataSize);
            int newSize = FSendQuerySize + dataSize;
            Array.Resize<byte>(ref FSendQuery, newSize);
            Array.Copy(bytes, 0, FSendQuery, FSendQuerySize, dataSize);
            FSendQuerySize = newSize;
        }

        /// <summary>
        /// Copies from the file stream's current position to its end.
        /// </summary>
        public void Write(ref FileStream value)
        {
            MemoryStream ms = new MemoryStream();
            value.CopyTo(ms);
            Write(ref ms);
        }

        #endregion

        /// <summary>
        /// Always discards any pending request, then returns false without writing when the socket
        /// is not connected. The header is the UInt16 code, and, if writeSize is true, an Int32
        /// placeholder that EndSend fills with the size.
        /// </summary>
        public bool BeginSend(UInt16 ACode, bool writeSize = false)
        {
            Array.Resize<byte>(ref FSendQuery, 0);
            FSendQuerySize = 0;
            if (!(FSocket.Connected))
            {
                return false;
            }
            Write(ACode);
            if (writeSize)
            {
                // The code takes two bytes, so the placeholder always starts at position 2.
                FQuerySizePos = FSendQuerySize;
                Write(0);
            }
            else
            {
                FQuerySizePos = -1;
            }
            return true;
        }

        public void CancelSend()
        {
            Array.Resize<byte>(ref FSendQuery, 0);
            FSendQuerySize = 0;
        }
            
        public operationResult EndSend()
        {
            operationResult result = new operationResult();
            // An empty buffer, for example after a failed BeginSend or after CancelSend, sends
            // nothing and returns a result with no error.
            if (FSendQuerySize == 0)
            {
                return result;
            }
            try
            {
                if (FQuerySizePos > -1)
                {
                    // The size counts from the placeholder to the end, so it includes the
                    // placeholder's 4 bytes but not the 2-byte code. For a code, the placeholder
                    // and a 10-byte payload, FSendQuerySize is 16 and the value written is 14.
                    byte[] arrSize = BitConverter.GetBytes(FSendQuerySize - FQuerySizePos);
                    Array.Copy(arrSize, 0, FSendQuery, FQuerySizePos, arrSize.Length);
                }
                FSocket.Send(FSendQuery);
            }
            catch(ArgumentNullException ex)
            {
                result.setError(common_var.Lang.Str(common_const.phErrorWhileSendingRequestToServer) + " (ArgumentNullException): " + ex.Message);
            }
            catch(SocketException ex)
            {
                result.setError(common_var.Lang.Str(common_const.phErrorWhileSendingRequestToServer) + " (SocketException): " + ex.Message);
            }
            catch(Exception ex)
            {
                result.setError(common_var.Lang.Str(common_const.phErrorWhileSendingRequestToServer) + " (UnknownException): " + ex.Message);
            }
            // The buffer is cleared whether the send worked or failed, so the next request starts
            // fresh.
            Array.Resize<byte>(ref FSendQuery, 0);
            FSendQuerySize = 0;
            return result;
        }

        public void queryPing()
        {
        }

        /// <summary>
        /// Errors from Shutdown are ignored, and Close runs in every case.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                FSocket.Shutdown(SocketShutdown.Both);
            }
            catch(Exception)
            {
            }
            finally
            {
                FSocket.Close();
            }
        }

        /// <summary>
        /// A new operationResult starts with no error, Code 0 and an empty Message. Data stays null
        /// unless GetAnswer reads a nonempty reply.
        /// </summary>
        public class operationResult
        {
            public ushort Code;
            public bool Error;
            public String Message;
            public BinaryReader Data;

            public operationResult()
            {
                Code = 0;
                Error = false;
                Message = "";
            }

            public void setError(string AMessage)
            {
                Error = true;
                Message = AMessage;
            }
        }
    }
}
