/*
 * Makes the report "Daily" of the project "Demo" through ssclib's own calls, the way the designer
 * does, and saves it where sscrep looks for it. The argument is the data folder (sscrep's own
 * output folder for the ssClient edition).
 */
using System;
using System.Data;
using System.IO;
using ssclib;
using Stimulsoft.Report.Dictionary;

namespace MakeReport
{
    class Program
    {
        /// <summary>
        /// Returns rep.Save()'s result as the process exit code, so 0 means the report was saved.
        /// </summary>
        static int Main(string[] args)
        {
            // Without an argument, common_var.pthData is not changed here.
            if (args.Length > 0)
                common_var.pthData = args[0];
            common_var.initSscLib(common_const.versionType.ssClient, common_const.appTypeEnum.aptReports);
            common_var.Log = new log("MakeReport-log.txt", false);

            report rep = new report("Demo", "Daily");
            // The project's reports folder is created before Save. CreateDirectory does nothing
            // when the folder is already there.
            Directory.CreateDirectory(common_var.GetReportsPath(rep.ProjectName));

            // The data source window: begin, end and interval variables, then the sources.
            AddVariable(rep, "Begin", typeof(DateTime), DateTime.Now.AddHours(-24.0));
            AddVariable(rep, "End", typeof(DateTime), DateTime.Now);
            // AddVariable stores 60, and the chained assignment replaces it at once, so Interval
            // ends up holding 3600.
            AddVariable(rep, "Interval", typeof(long), 60).ValueObject = 3600;
            // The two non-message sources pass long.MinValue as their message group. Only Events
            // gets a real group, MSGG_ALL.
            source hourly = AddSource(rep, "Hourly", common_const.ST_PERIODIC, long.MinValue);
            source changes = AddSource(rep, "Changes", common_const.ST_ON_CHANGE, long.MinValue);
            AddSource(rep, "Events", common_const.ST_MESSAGES, common_const.MSGG_ALL);

            // The project variables, as the designer reads them from the project.
            variable temperature = new variable("Temperature", 1) { DataType = common_const.DT_DOUBLE };
            variable pump = new variable("Pump", 2) { DataType = common_const.DT_BOOLEAN };
            variable setpoint = new variable("Setpoint", 3) { DataType = common_const.DT_DOUBLE, Description = "Temperature setpoint" };

            // "Add to source" (global.AddSourceColumn) and "Add variable" (global.AddReportVariable).
            AddSourceColumn(hourly, temperature, "Temperature");
            AddSourceColumn(changes, pump, "Pump");
            // The report variable takes the project variable's name and description and starts
            // with a null value. AddLink then ties the project variable to it by that name.
            StiVariable reportVar = AddVariable(rep, setpoint.Name, typeof(double), null);
            reportVar.Description = setpoint.Description;
            rep.AddLink(setpoint, reportVar.Name, false);

            // Any result other than 0 is printed as a save error and also becomes the exit code.
            int saved = rep.Save();
            Console.WriteLine(saved == 0 ? "Saved " + common_var.GetReportFilePath(rep.ProjectName, rep.ReportName) : "Save error " + saved);
            return saved;
        }

        /// <summary>
        /// Every variable made here may be used as an SQL parameter. It is added to the report
        /// dictionary and then returned, so the caller can set more fields on it.
        /// </summary>
        static StiVariable AddVariable(report rep, string name, Type type, object value)
        {
            StiVariable v = new StiVariable(name, type);
            v.AllowUseAsSqlParameter = true;
            v.ValueObject = value;
            rep.Report.Dictionary.Variables.Add(v);
            return v;
        }

        static source AddSource(report rep, string name, byte type, long msgGroupId)
        {
            // "Begin", "End" and "Interval" name the report variables that Main adds before any
            // source, so a source always refers to variables that already exist. The other numeric
            // arguments are passed as 0.
            source src = rep.AddSource(name, "Begin", "End", "Interval", 0, type, 0, msgGroupId, 0);
            src.FilterVarID = -1L;
            src.SourceData = new DataSet(name);
            src.SourceTable = new DataTable(name);
            // Every source starts with a timestamp column. Only the messages source adds the nine
            // message columns, each tagged with its own link code.
            AddColumn(src, common_const.phTimestamp, typeof(DateTime), "colTimestamp");
            if (type == common_const.ST_MESSAGES)
            {
                AddColumn(src, common_const.phGroupID, typeof(int), "colMsgGroupId");
                AddColumn(src, common_const.phMsgID, typeof(int), "colMsgId");
                AddColumn(src, common_const.phType, typeof(int), "colMsgType");
                AddColumn(src, common_const.phMessageText, typeof(string), "colMsgText");
                AddColumn(src, common_const.phObject, typeof(string), "colMsgObject");
                AddColumn(src, common_const.phCompleted, typeof(DateTime), "colMsgRecover");
                AddColumn(src, common_const.phDuration, typeof(TimeSpan), "colMsgDuration");
                AddColumn(src, common_const.phConfirmed, typeof(DateTime), "colMsgConfirm");
                AddColumn(src, common_const.phConfirmedUser, typeof(string), "colMsgUser");
            }
            // The table joins its data set only after all its columns exist. RegData registers the
            // set under "Simple-Scada Base", and Synchronize then builds the Stimulsoft data
            // source from it.
            src.SourceData.Tables.Add(src.SourceTable);
            rep.Report.RegData("Simple-Scada Base", src.SourceData);
            rep.Report.Dictionary.Synchronize();
            return src;
        }

        static void AddColumn(source src, int phrase, Type type, string linkCode)
        {
            // The column name is the phrase in the current language, so it changes with the
            // language. The linkCode extended property keeps a fixed code for each column.
            DataColumn column = new DataColumn(common_var.Lang.Str(phrase), type);
            column.ExtendedProperties.Add("linkCode", linkCode);
            src.SourceTable.Columns.Add(column);
        }

        static void AddSourceColumn(source src, variable projectVar, string name)
        {
            // AddSource has already run Synchronize, so the new column is added by hand in three
            // places that must agree: the DataTable, the source's Stimulsoft data source, and the
            // ssclib link. Its type comes from the project variable's GetCType(true).
            StiDataColumn column = new StiDataColumn(name, projectVar.GetCType(true));
            src.SourceTable.Columns.Add(new DataColumn(column.Name, column.Type));
            src.GetStiDataSource().Columns.Add(column);
            link lnk = src.AddLink(projectVar, name, false);
            lnk.ProcessingType = (byte)common_const.TCfgProcessingType.ptLastValue;
        }
    }
}
