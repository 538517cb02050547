/*
 * Renders a DataTable as text: a header line of column names, then one line per row, with fields
 * joined by the separator and each line ending in a line break.
 */
using System.Data;
using System.Linq;
using System.Text;

namespace Drarotro.Platform.CoreServices100.ExtensionMethods
{
    public static class DataTableExtensions
    {        
        public static string DataTableToString(this DataTable dataTable, string separator = ";")
        {
            var stringBuilder = new StringBuilder();

            var columnNames = dataTable.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray();
            stringBuilder.AppendLine(string.Join(separator, columnNames));
            
            foreach (var row in dataTable.Rows)
            {
                // Fields are written as their ToString text without quoting, and DBNull cells
                // become empty, so columns Id and Name with a row of 1 and null give "Id;Name"
                // then "1;".
                var fields = ((DataRow)row).ItemArray.Select(field => field.ToString()).ToArray();
                stringBuilder.AppendLine(string.Join(separator, fields));
            }

            return stringBuilder.ToString();
        }       
    }
}
