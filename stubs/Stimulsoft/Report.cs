/*
 * Stand-in for the Stimulsoft report engine's report (StiReport): the dictionary saved and loaded
 * as plain XML, data registration, and a plain-text render that every export writes as it is.
 * Real PDF/DOCX/XLSX encoding is renderer work and is not rebuilt. Only the members that ssclib,
 * sscrep and the designer call.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Stimulsoft.Report.Dictionary;
using Stimulsoft.Report.Export;

namespace Stimulsoft.Base
{
    // A plain setting: nothing checks it.
    public static class StiLicense
    {
        public static string Key;
    }
}

namespace Stimulsoft.Report
{
    public enum StiCalculationMode { Compilation, Interpretation }

    public enum StiExportFormat { Pdf, Html, Html5, Word2007, Excel2007, ExcelXml, Text, Csv, Dbf, Xps, Ppt2007, Json }

    public class StiReport
    {
        private string document;

        public string ReportName;
        /// <summary>
        /// Only stored. Nothing in this stub reads it, whereas Stimulsoft uses it to choose between
        /// compiling the report and interpreting it.
        /// </summary>
        public StiCalculationMode CalculationMode;
        public StiDictionary Dictionary = new StiDictionary();

        public StiDataSourcesCollection DataSources => Dictionary.DataSources;

        // Registers each table of the set as data store entry "name.table", replacing an earlier one.
        public void RegData(string name, DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables)
            {
                string entryName = name + "." + table.TableName;
                StiData data = Dictionary.DataStore[entryName];
                if (data == null)
                {
                    data = new StiData { Name = entryName, Alias = name };
                    Dictionary.DataStore.Add(data);
                }
                data.Data = table;
            }
        }

        public void Save(string path)
        {
            XElement root = new XElement("Report", new XAttribute("Name", ReportName ?? ""));
            foreach (StiVariable v in Dictionary.Variables)
                root.Add(new XElement("Variable", new XAttribute("Name", v.Name), new XAttribute("Type", v.Type.FullName),
                    new XAttribute("Description", v.Description ?? ""), new XAttribute("Sql", v.AllowUseAsSqlParameter),
                    v.ValueObject == null ? null : new XAttribute("Value", Convert.ToString(v.ValueObject, CultureInfo.InvariantCulture))));
            foreach (StiDataSource s in Dictionary.DataSources)
            {
                XElement source = new XElement("DataSource", new XAttribute("Name", s.Name), new XAttribute("Alias", s.Alias),
                    new XAttribute("NameInSource", (s as StiDataStoreSource)?.NameInSource ?? ""));
                foreach (StiDataColumn c in s.Columns)
                    source.Add(new XElement("Column", new XAttribute("Name", c.Name), new XAttribute("Type", c.Type.FullName),
                        c is StiCalcDataColumn ? new XAttribute("Expression", ((StiCalcDataColumn)c).Expression ?? "") : null));
                root.Add(source);
            }
            root.Save(path);
        }

        // Throws when the file is not a saved report.
        public void Load(string path)
        {
            XElement root = XElement.Load(path);
            if (root.Name != "Report")
                throw new FormatException("Not a report file: " + path);
            Dictionary = new StiDictionary();
            ReportName = (string)root.Attribute("Name");
            foreach (XElement e in root.Elements("Variable"))
            {
                StiVariable v = new StiVariable((string)e.Attribute("Name"), Type.GetType((string)e.Attribute("Type"), true));
                v.Description = (string)e.Attribute("Description");
                v.AllowUseAsSqlParameter = (bool)e.Attribute("Sql");
                v.ValueObject = (string)e.Attribute("Value");
                Dictionary.Variables.Add(v);
            }
            foreach (XElement e in root.Elements("DataSource"))
            {
                StiDataStoreSource s = new StiDataStoreSource((string)e.Attribute("NameInSource"), (string)e.Attribute("Name"));
                s.Alias = (string)e.Attribute("Alias");
                foreach (XElement c in e.Elements("Column"))
                {
                    Type type = Type.GetType((string)c.Attribute("Type"), true);
                    s.Columns.Add(c.Attribute("Expression") == null ? new StiDataColumn((string)c.Attribute("Name"), type)
                        : new StiCalcDataColumn((string)c.Attribute("Name"), type, (string)c.Attribute("Expression")));
                }
                Dictionary.DataSources.Add(s);
            }
        }

        // Builds a plain text document: the report name, the variables, then each data source's rows.
        public void Render(bool showProgress)
        {
            // showProgress is ignored here, while Stimulsoft's Render(true) shows a progress
            // window.
            StringBuilder text = new StringBuilder();
            text.AppendLine(ReportName);
            foreach (StiVariable v in Dictionary.Variables)
                text.AppendLine(v.Name + " = " + Format(v.ValueObject));
            foreach (StiDataSource s in Dictionary.DataSources)
            {
                text.AppendLine();
                text.AppendLine("[" + s.Name + "]");
                text.AppendLine(string.Join("\t", s.Columns.Select(c => c.Name)));
                DataTable table = Dictionary.DataStore[(s as StiDataStoreSource)?.NameInSource ?? ""]?.Data;
                if (table == null)
                    continue;
                // A calculated column has no table column, so its cells stay empty here, whereas
                // Stimulsoft computes them from the column's Expression.
                foreach (DataRow row in table.Rows)
                    text.AppendLine(string.Join("\t", s.Columns.Select(c => table.Columns.Contains(c.Name) ? Format(row[c.Name]) : "")));
            }
            document = text.ToString();
        }

        private static string Format(object value)
        {
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void ExportDocument(StiExportFormat format, string path)
        {
            ExportDocument(format, path, null);
        }

        /// <summary>
        /// format and settings are both ignored, and the plain text is written as it is. Stimulsoft
        /// instead encodes the document in the chosen format using the given settings.
        /// </summary>
        public void ExportDocument(StiExportFormat format, string path, StiExportSettings settings)
        {
            SaveDocument(path);
        }

        public void SaveDocument(string path)
        {
            if (document == null)
                throw new InvalidOperationException("The report is not rendered.");
            File.WriteAllText(path, document, Encoding.UTF8);
        }
    }
}
