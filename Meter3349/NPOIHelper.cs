using System.Data;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Meter3349
{
    /// <summary>
    /// Writes a DataTable as an .xlsx workbook with NPOI.
    /// </summary>
    public static class NPOIHelper
    {
        /// <summary>
        /// 导出DataTable至Excel: the header text as a first row when it is not null, then the
        /// column names, then the rows, all as text cells. Any failure gives false.
        /// </summary>
        public static bool ExportDTtoExcel(DataTable dtSource, string strHeaderText, string strFileName)
        {
            try
            {
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet();
                int rowIndex = 0;
                if (strHeaderText != null)
                {
                    sheet.CreateRow(rowIndex++).CreateCell(0).SetCellValue(strHeaderText);
                }
                IRow headerRow = sheet.CreateRow(rowIndex++);
                for (int i = 0; i < dtSource.Columns.Count; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(dtSource.Columns[i].ColumnName);
                }
                foreach (DataRow row in dtSource.Rows)
                {
                    IRow dataRow = sheet.CreateRow(rowIndex++);
                    for (int i = 0; i < dtSource.Columns.Count; i++)
                    {
                        dataRow.CreateCell(i).SetCellValue(row[i].ToString());
                    }
                }
                using (FileStream fs = new FileStream(strFileName, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
