// Part of the ERP V10 stand-in: the plain data files of a sample installation. The platform data
// (Plataforma.xml) and each company's data (<CODE>.xml) are DataSet XML files in the instance
// folder. No SQL runs: a query answers with the rows of the table after its first FROM, shaped as
// its select list, and other SQL is only recorded.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Drarotro.Platform.Runtime;

namespace ErpV10StandIn
{
    internal static class DataStore
    {
        public static string InstanceFolder(int platformType, string instance)
        {
            return RuntimeConfiguration.Platform((RuntimeConfiguration.EnumPlatformType)platformType).Instance(instance).Module("ADM").DataPath;
        }

        public static DataSet Load(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Data file not found: " + file);
            }
            var data = new DataSet(Path.GetFileNameWithoutExtension(file));
            data.ReadXml(file);
            return data;
        }

        public static IEnumerable<DataRow> Rows(DataSet data, string table)
        {
            return data.Tables.Contains(table) ? data.Tables[table].Rows.Cast<DataRow>() : Enumerable.Empty<DataRow>();
        }

        public static string Text(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && !row.IsNull(column) ? row[column].ToString() : null;
        }

        public static double Number(DataRow row, string column)
        {
            var text = Text(row, column);
            return string.IsNullOrWhiteSpace(text) ? 0 : double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static bool Flag(DataRow row, string column)
        {
            var text = Text(row, column);
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static bool InList(DataRow row, string column, string item)
        {
            return (Text(row, column) ?? string.Empty).Split(';').Any(i => string.Equals(i.Trim(), item, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds a row, creating the table and the columns it lacks.
        /// </summary>
        public static void AddRow(DataSet data, string table, IDictionary<string, object> values)
        {
            var target = data.Tables.Contains(table) ? data.Tables[table] : data.Tables.Add(table);
            foreach (var column in values.Keys.Where(c => !target.Columns.Contains(c)))
            {
                target.Columns.Add(column);
            }
            var row = target.NewRow();
            foreach (var value in values)
            {
                row[value.Key] = value.Value == null ? (object)DBNull.Value
                    : Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            target.Rows.Add(row);
        }

        /// <summary>
        /// The rows of the table named after the first FROM, with one column for each item of the
        /// select list: an item "Alias = Expr" or "Expr AS Alias" takes the table's column named
        /// Alias, else the column Expr ends with; "*" takes every column.
        /// </summary>
        public static DataTable Query(DataSet data, string sql)
        {
            var match = Regex.Match(sql, @"^\s*SELECT\s+(?:DISTINCT\s+)?(?:TOP\s+\d+\s+)?(?<list>.*?)\bFROM\s+(?:\w+\.)*\[?(?<table>\w+)\]?", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                throw new InvalidOperationException("Not a query: " + sql);
            }
            var tableName = match.Groups["table"].Value;
            if (!data.Tables.Contains(tableName))
            {
                throw new InvalidOperationException($"Invalid object name '{tableName}'.");
            }
            var source = data.Tables[tableName];
            var result = new DataTable(tableName);
            var columns = new List<KeyValuePair<string, string>>();

            foreach (var item in SplitList(match.Groups["list"].Value))
            {
                if (item == "*")
                {
                    columns.AddRange(source.Columns.Cast<DataColumn>().Select(c => new KeyValuePair<string, string>(c.ColumnName, c.ColumnName)));
                    continue;
                }
                var aliased = Regex.Match(item, @"^\[?(\w+)\]?\s*=\s*(.+)$|^(.+?)\s+AS\s+\[?(\w+)\]?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                var alias = aliased.Success ? (aliased.Groups[1].Success ? aliased.Groups[1].Value : aliased.Groups[4].Value) : null;
                var expression = aliased.Success ? (aliased.Groups[2].Success ? aliased.Groups[2].Value : aliased.Groups[3].Value) : item;
                var sourceColumn = Regex.Match(expression, @"(\w+)\]?\s*$").Groups[1].Value;
                columns.Add(new KeyValuePair<string, string>(alias ?? sourceColumn, source.Columns.Contains(alias ?? string.Empty) ? alias : sourceColumn));
            }

            foreach (var column in columns)
            {
                result.Columns.Add(column.Key, source.Columns.Contains(column.Value) ? source.Columns[column.Value].DataType : typeof(string));
            }
            foreach (DataRow row in source.Rows)
            {
                result.Rows.Add(columns.Select(c => source.Columns.Contains(c.Value) ? row[c.Value] : DBNull.Value).ToArray());
            }
            return result;
        }

        /// <summary>
        /// The number of statements in a batch: its non-empty parts between semicolons, comments
        /// left out.
        /// </summary>
        public static int CountStatements(string sql)
        {
            var code = Regex.Replace(sql, @"--[^\n]*", string.Empty);
            return code.Split(';').Count(s => !string.IsNullOrWhiteSpace(s));
        }

        private static IEnumerable<string> SplitList(string list)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] == '(') depth++;
                else if (list[i] == ')') depth--;
                else if (list[i] == ',' && depth == 0)
                {
                    yield return list.Substring(start, i - start).Trim();
                    start = i + 1;
                }
            }
            yield return list.Substring(start).Trim();
        }
    }

    /// <summary>
    /// One company's data file. A transaction works on a copy that a rollback drops and a commit
    /// saves; outside a transaction every change is saved at once.
    /// </summary>
    internal class CompanyData
    {
        private readonly string file;
        private DataSet committed;
        private DataSet working;

        public CompanyData(string file)
        {
            this.file = file;
            committed = DataStore.Load(file);
        }

        public DataSet Current => working ?? committed;

        public bool InTransaction => working != null;

        public void Begin()
        {
            if (working != null)
            {
                throw new InvalidOperationException("A transaction is already open.");
            }
            working = committed.Copy();
        }

        public void Rollback()
        {
            working = null;
        }

        public void Commit()
        {
            committed = working ?? committed;
            working = null;
            committed.WriteXml(file);
        }

        public void Changed()
        {
            if (working == null)
            {
                committed.WriteXml(file);
            }
        }

        /// <summary>
        /// Records SQL that the stand-in does not run, and returns the number of its statements.
        /// </summary>
        public int Record(string sql)
        {
            DataStore.AddRow(Current, "ComandosSQL", new Dictionary<string, object> { { "Texto", sql } });
            Changed();
            return DataStore.CountStatements(sql);
        }
    }
}
