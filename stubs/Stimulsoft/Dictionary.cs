/*
 * Stand-in for the Stimulsoft report engine's dictionary (variables, data sources, data store).
 * Written from its callers in ssclib, sscrep and the designer: only the members they use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Stimulsoft.Report.Dictionary
{
    public class StiVariable
    {
        private object valueObject;

        public string Name;
        public Type Type;
        public string Description;
        public bool AllowUseAsSqlParameter;

        public StiVariable(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        // Always a value of Type, whichever of Value and ValueObject was set.
        public object ValueObject
        {
            get { return valueObject; }
            set { valueObject = ToType(value, CultureInfo.InvariantCulture); }
        }

        // The value as text in the current culture.
        public string Value
        {
            get { return valueObject == null ? null : Convert.ToString(valueObject, CultureInfo.CurrentCulture); }
            set { valueObject = ToType(value, CultureInfo.CurrentCulture); }
        }

        private object ToType(object value, IFormatProvider culture)
        {
            if (value == null || Type.IsInstanceOfType(value))
                return value;
            if (value is string && (string)value == "")
                return null;
            if (Type == typeof(TimeSpan))
                return TimeSpan.Parse(Convert.ToString(value, culture), culture);
            return Convert.ChangeType(value, Type, culture);
        }
    }

    public class StiVariablesCollection : List<StiVariable>
    {
        public StiVariable this[string name] => Find(v => v.Name == name);
    }

    public class StiDataColumn
    {
        public string Name;
        public string NameInSource;
        public string Alias;
        public Type Type;

        public StiDataColumn(string name, Type type)
        {
            Name = name;
            NameInSource = name;
            Alias = name;
            Type = type;
        }
    }

    // A column whose value the report computes; it has no DataTable column.
    public class StiCalcDataColumn : StiDataColumn
    {
        public string Expression;

        public StiCalcDataColumn(string name, Type type, string expression) : base(name, type)
        {
            Expression = expression;
        }
    }

    public class StiDataColumnsCollection : List<StiDataColumn>
    {
        public StiDataColumn this[string name] => Find(c => c.Name == name);
    }

    public class StiDataSource
    {
        public string Name;
        public string Alias;
        public StiDataColumnsCollection Columns = new StiDataColumnsCollection();

        public StiDataSource(string name)
        {
            Name = name;
            Alias = name;
        }

        public int GetColumnIndex(string name)
        {
            return Columns.FindIndex(c => c.Name == name);
        }
    }

    public class StiDataStoreSource : StiDataSource
    {
        // The name of the data store entry that holds the rows.
        public string NameInSource;

        public StiDataStoreSource(string nameInSource, string name) : base(name)
        {
            NameInSource = nameInSource;
        }
    }

    public class StiDataSourcesCollection : List<StiDataSource>
    {
        public StiDataSource this[string name] => Find(s => s.Name == name);
    }

    public class StiData
    {
        public string Name;
        public string Alias;
        public DataTable Data;
    }

    public class StiDataCollection : List<StiData>
    {
        public StiData this[string name] => Find(d => d.Name == name);
    }

    public class StiDictionary
    {
        public StiVariablesCollection Variables = new StiVariablesCollection();
        public StiDataSourcesCollection DataSources = new StiDataSourcesCollection();
        public StiDataCollection DataStore = new StiDataCollection();

        // Creates a data source for each registered table that has none; existing ones stay.
        public void Synchronize()
        {
            foreach (StiData data in DataStore)
            {
                if (DataSources.Exists(s => s is StiDataStoreSource && ((StiDataStoreSource)s).NameInSource == data.Name))
                    continue;
                StiDataStoreSource source = new StiDataStoreSource(data.Name, data.Data.TableName);
                foreach (DataColumn column in data.Data.Columns)
                    source.Columns.Add(new StiDataColumn(column.ColumnName, column.DataType));
                DataSources.Add(source);
            }
        }
    }
}
