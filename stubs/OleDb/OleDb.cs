// Replaces System.Data.OleDb's OleDbConnection and OleDbDataAdapter off Windows, where the Jet
// OLE DB 4.0 provider that ExcelComponent.Execute asks for does not exist. It does Jet's work for
// the query that Execute builds, "select * from [SHEET$]" with an optional " where FILTER", and
// reads the .xls file with ExcelDataReader. Only the members that Execute calls.
#region 使用命名空间声明
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

using ExcelDataReader;
#endregion

namespace System.Data.OleDb
{
    internal class OleDbConnection
    {
        private readonly DbConnectionStringBuilder builder = new DbConnectionStringBuilder();

        public OleDbConnection(string connectionString)
        {
            builder.ConnectionString = connectionString;
        }

        public string DataSource
        {
            get
            {
                return (string)builder["Data Source"];
            }
        }

        // Extended Properties 中 HDR=yes 时，工作表的第一行是列名
        internal bool HasHeaderRow
        {
            get
            {
                return ((string)builder["Extended Properties"]).IndexOf("HDR=yes", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }
    }

    internal class OleDbDataAdapter
    {
        private readonly string selectCommandText;
        private readonly OleDbConnection selectConnection;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            this.selectCommandText = selectCommandText;
            this.selectConnection = selectConnection;
        }

        public int Fill(DataTable dataTable)
        {
            // Only this one query shape is parsed. The where text is evaluated with
            // DataTable.Select expression syntax, not by Jet's SQL engine.
            Match query = Regex.Match(selectCommandText, @"^select \* from \[(.*)\$\]( where (.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string sheetName = query.Groups[1].Value;
            List<object[]> rows = new List<object[]>();
            int columnCount;
            // 读完后关闭文件，Execute接着会删除它
            using (FileStream stream = File.OpenRead(selectConnection.DataSource))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateBinaryReader(stream))
            {
                while (!string.Equals(reader.Name, sheetName, StringComparison.OrdinalIgnoreCase))
                {
                    if (!reader.NextResult())
                        throw new DataException("The sheet '" + sheetName + "$' could not be found in the workbook.");
                }
                columnCount = reader.FieldCount;
                while (reader.Read())
                {
                    object[] row = new object[columnCount];
                    for (int i = 0; i < columnCount; i++)
                        row[i] = reader.GetValue(i);
                    rows.Add(row);
                }
            }

            int firstRow = selectConnection.HasHeaderRow && rows.Count > 0 ? 1 : 0;
            for (int i = 0; i < columnCount; i++)
            {
                // 列名取自第一行；没有列名时，同Jet一样命名为F1, F2...
                object name = firstRow == 1 ? rows[0][i] : null;
                // 列的类型取自它的值；IMEX=1 时混合类型的列按文本读取
                Type type = null;
                // A mixed column becomes text whether or not IMEX=1 is set, because this stub
                // never reads IMEX from Extended Properties; Jet does this only with IMEX=1.
                for (int r = firstRow; r < rows.Count; r++)
                {
                    if (rows[r][i] != null)
                        type = (type == null || type == rows[r][i].GetType()) ? rows[r][i].GetType() : typeof(string);
                }
                dataTable.Columns.Add(name == null ? "F" + (i + 1) : Convert.ToString(name, CultureInfo.InvariantCulture), type ?? typeof(string));
            }
            for (int r = firstRow; r < rows.Count; r++)
                dataTable.Rows.Add(rows[r]);

            // where 子句由 DataTable.Select 求值，不符合的行被删除
            if (query.Groups[3].Success)
            {
                HashSet<DataRow> kept = new HashSet<DataRow>(dataTable.Select(query.Groups[3].Value));
                foreach (DataRow row in dataTable.Select())
                {
                    if (!kept.Contains(row))
                        dataTable.Rows.Remove(row);
                }
            }
            return dataTable.Rows.Count;
        }

        public void Dispose()
        {
            // 文件已在Fill中关闭
        }
    }
}
