/*
 * Checks ssclib's report files, project version, ini settings and phrase language against files on
 * disk. Each test first calls TestEnv.Init, which returns the folder path that the tests append
 * file names to. Most tests build a report with TestEnv.MakeReport, save it, and load it back
 * through a new report object. The language tests write Options.ini and then make a new lang, so
 * the phrases come from that file.
 */
using System;
using System.Data;
using System.IO;
using ssclib;
using Xunit;

namespace tests
{
    public class LibraryTests
    {
        [Fact]
        public void ReportSavedAndLoadedBackKeepsSourcesAndLinks()
        {
            TestEnv.Init();
            DateTime begin = new DateTime(2026, 1, 1, 0, 0, 0);
            Assert.Equal(0, TestEnv.MakeReport("Demo", "Daily", begin, begin.AddDays(1)).Save());

            report back = new report("Demo", "Daily");
            Assert.Equal(0, back.Load());
            // Values keep their types through the file. Interval must come back as a long, because
            // a boxed int 3600 would not equal 3600L.
            Assert.Equal(begin, back.FindVariableByName("Begin").ValueObject);
            Assert.Equal(3600L, back.FindVariableByName("Interval").ValueObject);
            Assert.Equal(3, back.SourceList.Count);
            source hourly = back.FindSourceByName("Hourly");
            Assert.Equal(1, hourly.Periodic);
            // The time column comes first under the Russian timestamp phrase, and the linked
            // column follows it.
            Assert.Equal(new[] { "Время", "Temperature" }, new[] { hourly.SourceTable.Columns[0].ColumnName, hourly.SourceTable.Columns[1].ColumnName });
            Assert.Equal(1, hourly.FindLinkByColumnName("Temperature").ProjectVarID);
            // A column's link code is kept in its ExtendedProperties under linkCode and must
            // survive the save and load.
            Assert.Equal("colMsgDuration", back.FindSourceByName("Events").SourceTable.Columns[3].ExtendedProperties["linkCode"]);
            Assert.Equal(3, back.FindLinkByReportVarName("Setpoint").ProjectVarID);
        }

        [Fact]
        public void ReportLoadReportsMissingFiles()
        {
            TestEnv.Init();
            report rep = new report("Demo", "Missing");
            // Load checks in a fixed order, traced here. No report file gives 4. A report file
            // without an info file gives 3, even though the report text looks valid. Both files
            // present with unreadable report text gives 9.
            Assert.Equal(4, rep.Load());
            File.WriteAllText(common_var.GetReportFilePath("Demo", "Missing"), "<Report Name=\"Missing\" />");
            Assert.Equal(3, rep.Load());
            File.WriteAllText(common_var.GetReportInfoFilePath("Demo", "Missing"), "");
            File.WriteAllText(common_var.GetReportFilePath("Demo", "Missing"), "not a report");
            Assert.Equal(9, rep.Load());
        }

        [Fact]
        public void ProjectVersionHasTheScaleOfVersionToSummary()
        {
            TestEnv.Init();
            using (BinaryWriter w = new BinaryWriter(File.Create(common_var.GetProjectPath("Demo") + @"\Project.spr")))
            {
                w.Write(new DateTime(2026, 1, 1).ToOADate());
                Array.ForEach(new ushort[] { 2, 7, 3, 1 }, w.Write);
            }
            common_var.LoadProjectVersion("Demo");
            // The four parts 2, 7, 3 and 1 after the date combine as 2×1,000,000 + 7×100,000 +
            // 3×1,000 + 1 = 2,703,001.
            Assert.Equal(2703001, common_var.currentProjectVersion);
        }

        [Fact]
        public void SplitSettingsRoundTripThroughIni()
        {
            string file = TestEnv.Init() + "ReportSettings.ini";
            File.Create(file).Close();
            ini settings = new ini(file);
            settings.AddSetting("common", "colVarWidth", "1.5");
            settings.AddSetting("common", "colContentWidth", "3");
            // Adding a key that is already present replaces its value, so 2.5 is read back and not
            // 1.5.
            settings.AddSetting("common", "colVarWidth", "2.5");
            settings.SaveSettings();

            ini back = new ini(file);
            Assert.Equal("2.5", back.GetSetting("common", "colVarWidth"));
            Assert.Equal("3", back.GetSetting("common", "colContentWidth"));
            // A key that is not in the file reads as an empty string.
            Assert.Equal("", back.GetSetting("common", "absent"));
        }

        [Fact]
        public void PhrasesComeInTheDefaultLanguageWithoutOptions()
        {
            TestEnv.Init();
            // With no Options.ini, the phrases are Russian and the culture is ru-RU.
            Assert.Equal("Отчёт", common_var.Lang.Str(common_const.phReport));
            Assert.Equal("ru-RU", common_var.Lang.GetCulture());
        }

        [Fact]
        public void OptionsFileChoosesTheLanguage()
        {
            string dir = TestEnv.Init();
            File.WriteAllText(dir + "Options.ini", "[Settings]\nLanguage=1\n");
            common_var.Lang = new lang();
            Assert.Equal("Report", common_var.Lang.Str(common_const.phReport));
        }

        [Fact]
        public void TimestampPhraseIsTheColumnFindTimeColumnFinds()
        {
            string dir = TestEnv.Init();
            foreach (string language in new[] { "0", "1", "3", "4" })
            {
                File.WriteAllText(dir + "Options.ini", "[Settings]\nLanguage=" + language + "\n");
                common_var.Lang = new lang();
                DataTable table = new DataTable();
                table.Columns.Add("Value", typeof(double));
                table.Columns.Add(common_var.Lang.Str(common_const.phTimestamp), typeof(DateTime));
                // Column 0 is Value, so getting index 1 shows that the search with true matches
                // the timestamp phrase in each of the four languages, not only the literal Russian
                // name passed in.
                Assert.Equal(1, common_var.FindTimeColumnIndex(table, "Время", true));
            }
        }
    }
}
