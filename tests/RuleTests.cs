/*
 * Exercises ssclib's source and report rules: filling a source table over a time range, trimming
 * empty rows, saving, renaming and deleting report files, renaming a source, dropping links of
 * removed columns, and writing the log. Each test starts with TestEnv.Init. All but the log test
 * take their source from a report built by TestEnv.MakeReport, whose Hourly source the helper
 * below fetches.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using ssclib;
using Xunit;

namespace tests
{
    public class RuleTests
    {
        static readonly DateTime Begin = new DateTime(2026, 1, 1, 0, 0, 0);

        static source Hourly(report rep)
        {
            return rep.FindSourceByName("Hourly");
        }

        [Fact]
        public void MonthlySplitStampsMonthEndsClampedToTheRange()
        {
            TestEnv.Init();
            source src = Hourly(TestEnv.MakeReport("Demo", "Daily", Begin, Begin));
            // An interval of -1 splits by calendar month. Traced for 15 Jan to 10 Mar, the rows
            // are the range start, the millisecond before 1 March, and the range end.
            src.FillTableByTime(ref src, new DateTime(2026, 1, 15), new DateTime(2026, 3, 10), -1);
            Assert.Equal(3, src.SourceTable.Rows.Count);
            Assert.Equal(new DateTime(2026, 1, 15), src.SourceTable.Rows[0][0]);
            Assert.Equal(new DateTime(2026, 3, 1).AddMilliseconds(-1), src.SourceTable.Rows[1][0]);
            Assert.Equal(new DateTime(2026, 3, 10), src.SourceTable.Rows[2][0]);
        }

        [Fact]
        public void TooShortRangeGivesNoRows()
        {
            TestEnv.Init();
            source src = Hourly(TestEnv.MakeReport("Demo", "Daily", Begin, Begin));
            // A 5-second span with a step of 1 is expected to leave the table with no rows.
            src.FillTableByTime(ref src, Begin, Begin.AddSeconds(5), 1);
            Assert.Equal(0, src.SourceTable.Rows.Count);
        }

        [Fact]
        public void EmptyRowsAreTrimmedAtTheEdgesOrEverywhere()
        {
            TestEnv.Init();
            foreach (byte trim in new byte[] { common_const.ERA_TRIM_BEGINEND, common_const.ERA_TRIM_ALL, common_const.ERA_NO_DELETE })
            {
                source src = Hourly(TestEnv.MakeReport("Demo", "Daily", Begin, Begin));
                src.FillTableByTime(ref src, Begin, Begin.AddHours(5), 3600);
                src.SourceTable.Rows[1]["Temperature"] = 1.0;
                src.SourceTable.Rows[3]["Temperature"] = 3.0;
                src.ClearEmptyRows(ref src, trim);
                // Five hourly rows have values only in rows 1 and 3. Trimming the ends drops rows
                // 0 and 4 and leaves 3. Trimming all also drops row 2 and leaves 2. No delete
                // keeps all 5. Each mode works on a freshly built report.
                Assert.Equal(trim == common_const.ERA_TRIM_BEGINEND ? 3 : trim == common_const.ERA_TRIM_ALL ? 2 : 5, src.SourceTable.Rows.Count);
            }
        }

        [Fact]
        public void ReportFilesSaveAsRenameFindAndDelete()
        {
            TestEnv.Init();
            report rep = TestEnv.MakeReport("Demo", "Daily", Begin, Begin.AddDays(1));
            rep.Save();
            // SaveAs writes Copy and moves the object to that name, while Daily's files stay.
            // Renaming to Daily then hits an existing report, and renaming to Renamed leaves no
            // Copy behind.
            Assert.True(rep.SaveAs("Copy"));
            Assert.Equal(common_const.EC_REPORT_EXISTS, common_var.FindReportByName("Demo", "Daily"));
            Assert.Equal(common_const.EC_REPORT_EXISTS, rep.Rename("Daily"));
            Assert.Equal(0, rep.Rename("Renamed"));
            Assert.Equal(0, common_var.FindReportByName("Demo", "Copy"));

            report back = new report("Demo", "Renamed");
            Assert.Equal(0, back.Load());
            Assert.Equal(3, back.SourceList.Count);
            back.Delete();
            Assert.Equal(0, common_var.FindReportByName("Demo", "Renamed"));
            Assert.Equal(common_const.EC_REPORT_EXISTS, common_var.FindReportByName("Demo", "Daily"));
        }

        [Fact]
        public void RenamedSourceKeepsItsDataSourceAndLinks()
        {
            TestEnv.Init();
            report rep = TestEnv.MakeReport("Demo", "Daily", Begin, Begin.AddDays(1));
            source src = Hourly(rep);
            Assert.True(src.Rename("Hours"));
            // The rename reaches both the data source and its data store key. The number of data
            // sources stays 3 instead of growing.
            Assert.Equal("Hours", src.GetStiDataSource().Name);
            Assert.NotNull(rep.Report.Dictionary.DataStore["Simple-Scada Base.Hours"]);
            Assert.Equal(3, rep.Report.DataSources.Count);
            rep.Save();

            report back = new report("Demo", "Daily");
            back.Load();
            Assert.Equal(1, back.FindSourceByName("Hours").FindLinkByColumnName("Temperature").ProjectVarID);
        }

        [Fact]
        public void LinksOfRemovedColumnsAreDropped()
        {
            TestEnv.Init();
            report rep = TestEnv.MakeReport("Demo", "Daily", Begin, Begin.AddDays(1));
            source src = Hourly(rep);
            src.GetStiDataSource().Columns.RemoveAt(1);
            // RefreshSourceTable rebuilds SourceTable from the data source after column 1 is
            // removed there. The Temperature link goes with it, and only the time column is left.
            rep.RefreshSourceTable(ref src);
            Assert.Null(src.FindLinkByColumnName("Temperature"));
            Assert.Single(src.SourceTable.Columns);
        }

        [Fact]
        public void LogWritesStampedLinesToAFreshFile()
        {
            TestEnv.Init();
            log first = new log("rules-log.txt", false);
            first.WriteStr("first line", false);
            log second = new log("rules-log.txt", false);
            second.WriteStr("second line", false);
            string path = (string)typeof(log).GetField("logFilePath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(second);
            string text = File.ReadAllText(path);
            Assert.DoesNotContain("first line", text);
            // A second log on the same name starts the file afresh. The pattern expects exactly
            // one line: any non-space prefix, a dd.MM.yyyy HH:mm:ss.fff stamp, " | ", the text,
            // and CRLF.
            Assert.Matches(@"^\S*\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d\.\d{3} \| second line\r\n$", text);
        }
    }
}
