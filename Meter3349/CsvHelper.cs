using System.Data;
using System.IO;
using System.Text;

namespace Meter3349
{
    /// <summary>
    /// Writes a DataTable as a UTF-8 CSV file.
    /// </summary>
    public static class CsvHelper
    {
        /// <summary>
        /// 导出信息至CSV文件: a line of column names, then a line per row. A field holding a comma or a
        /// quote is quoted, its quotes doubled. Any failure gives false.
        /// </summary>
        public static bool dt2csv(DataTable dt, string strFilePath)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(strFilePath, false, Encoding.UTF8))
                {
                    string[] fields = new string[dt.Columns.Count];
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        fields[i] = CsvField(dt.Columns[i].ColumnName);
                    }
                    sw.WriteLine(string.Join(",", fields));
                    foreach (DataRow row in dt.Rows)
                    {
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            fields[i] = CsvField(row[i].ToString());
                        }
                        sw.WriteLine(string.Join(",", fields));
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string CsvField(string field)
        {
            if (field.IndexOfAny(new char[] { ',', '"' }) >= 0)
            {
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            }
            return field;
        }
    }
}
