/*
 * Sets up test runs for the report library. Init starts the library once per process, then gives
 * each call a new temporary folder for projects and program data and a new language object.
 * MakeReport builds a report with Begin, End, Interval and Setpoint variables and three sources,
 * through private helpers that fill each source's DataSet and DataTable and register them with the
 * report dictionary. Tests run one at a time, so no two tests set common_var's static fields at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ssclib;
using Stimulsoft.Report.Dictionary;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    static class TestEnv
    {
        /// <summary>
        /// Never reset, so only the first Init starts the library and opens the log.
        /// </summary>
        static bool started;

        // Starts the library as the programs do, then points its folders at a new temporary folder.
        public static string Init()
        {
            if (!started)
            {
                common_var.initSscLib(common_const.versionType.ssClient, common_const.appTypeEnum.aptSscRep);
                common_var.Log = new log("tests-log.txt", false, true);
                started = true;
            }
            // The GUID makes a new empty folder on each call, and the path ends with a separator.
            string dir = Path.Combine(Path.GetTempPath(), "ssc-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            common_var.pthProjects = dir;
            common_var.pthProgramData = dir;
            common_var.Lang = new lang();
            return dir;
        }

        // A report made as the designer makes one: the source window's variables and columns,
        // AddSourceColumn's linked columns and AddReportVariable's linked variable.
        public static report MakeReport(string project, string name, DateTime begin, DateTime end)
        {
            report rep = new report(project, name);
            AddVariable(rep, "Begin", typeof(DateTime), begin);
            AddVariable(rep, "End", typeof(DateTime), end);
            AddVariable(rep, "Interval", typeof(long), 3600);
            // Hourly (type 1) and Changes (type 0) each get one column, linked to project
            // variables 1 and 2; Events (type 2) gets message columns only.
            AddSource(rep, "Hourly", 1);
            AddColumn(rep.FindSourceByName("Hourly"), 1, "Temperature", typeof(double));
            AddSource(rep, "Changes", 0);
            AddColumn(rep.FindSourceByName("Changes"), 2, "Pump", typeof(double));
            AddSource(rep, "Events", 2);
            AddVariable(rep, "Setpoint", typeof(double), 0.0);
            // Links project variable 3 to Setpoint.
            rep.AddLink(3, "Setpoint", false);
            return rep;
        }

        static void AddVariable(report rep, string name, Type type, object value)
        {
            StiVariable v = new StiVariable(name, type);
            v.ValueObject = value;
            rep.Report.Dictionary.Variables.Add(v);
        }

        static void AddSource(report rep, string name, byte type)
        {
            // Type 2 passes common_const.MSGG_ALL in this argument and other types pass
            // long.MinValue, so Events gets MSGG_ALL.
            source src = rep.AddSource(name, "Begin", "End", "Interval", 0, type, 0, type == 2 ? common_const.MSGG_ALL : long.MinValue, 0);
            src.SourceData = new DataSet(name);
            src.SourceTable = new DataTable(name);
            // The column name comes from the current language text and the fixed linkCode is
            // stored with it.
            AddTableColumn(src, common_var.Lang.Str(common_const.phTimestamp), typeof(DateTime), "colTimestamp");
            if (type == 2)
            {
                AddTableColumn(src, common_var.Lang.Str(common_const.phMessageText), typeof(string), "colMsgText");
                AddTableColumn(src, common_var.Lang.Str(common_const.phObject), typeof(string), "colMsgObject");
                AddTableColumn(src, common_var.Lang.Str(common_const.phDuration), typeof(TimeSpan), "colMsgDuration");
            }
            src.SourceData.Tables.Add(src.SourceTable);
            rep.Report.RegData("Simple-Scada Base", src.SourceData);
            // Registers each source's DataSet under the same name, then synchronizes the
            // dictionary with it.
            rep.Report.Dictionary.Synchronize();
        }

        static void AddTableColumn(source src, string name, Type type, string linkCode)
        {
            DataColumn column = new DataColumn(name, type);
            column.ExtendedProperties.Add("linkCode", linkCode);
            src.SourceTable.Columns.Add(column);
        }

        static void AddColumn(source src, long projectVarId, string name, Type type)
        {
            StiDataColumn column = new StiDataColumn(name, type);
            // Adds the column to both the DataTable and the report's data source, then links it by
            // the given project variable id.
            src.SourceTable.Columns.Add(new DataColumn(column.Name, column.Type));
            src.GetStiDataSource().Columns.Add(column);
            src.AddLink(projectVarId, name, false);
        }
    }
}
