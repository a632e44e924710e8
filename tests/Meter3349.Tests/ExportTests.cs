/*
 * Builds a two-row DataTable from ListData through ModelHandler and checks the CSV, tab-separated
 * text and xlsx exports written from it.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Meter3349W;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Meter3349.Tests
{
    public class ExportTests
    {
        static DataTable Readings()
        {
            List<ListData> rows = new List<ListData>
            {
                new ListData { No = "1", Value = "1,5", Unit = "mVDC", Time = "2026/12/14 10:00:00" },
                new ListData { No = "2", Value = "0L", Unit = "MΩ", Time = "2026/12/14 10:00:01" }
            };
            return new ModelHandler<ListData>().FillDataTable(rows);
        }

        static string TempFile(string extension)
        {
            // A random name with the wanted extension; unlike GetTempFileName, no file is created
            // ahead of the export.
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
        }

        [Fact]
        public void CsvKeepsAValueWithACommaWhole()
        {
            string path = TempFile(".csv");
            Assert.True(CsvHelper.dt2csv(Readings(), path));

            // Encoding.UTF8 makes StreamWriter write a byte order mark, which ReadAllLines
            // consumes rather than returning it in the first line.
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            File.Delete(path);
            Assert.Equal(new[] { "No,Value,Unit,Time", "1,\"1,5\",mVDC,2026/12/14 10:00:00", "2,0L,MΩ,2026/12/14 10:00:01" }, lines);
        }

        [Fact]
        public void TxtWritesTabSeparatedLines()
        {
            string path = TempFile(".txt");
            Assert.True(TxtHelper.dt2txt(Readings(), path));

            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            File.Delete(path);
            // Tab separation leaves 1,5 unquoted.
            Assert.Equal(new[] { "No\tValue\tUnit\tTime", "1\t1,5\tmVDC\t2026/12/14 10:00:00", "2\t0L\tMΩ\t2026/12/14 10:00:01" }, lines);
        }

        [Fact]
        public void ExcelHasTheHeaderTextThenTheColumnNamesThenTheRows()
        {
            string path = TempFile(".xlsx");
            Assert.True(NPOIHelper.ExportDTtoExcel(Readings(), "Record", path));

            using (FileStream fs = File.OpenRead(path))
            {
                ISheet sheet = new XSSFWorkbook(fs).GetSheetAt(0);
                // Row 0 holds the header text, row 1 the column names, and rows 2 and 3 the
                // readings.
                Assert.Equal("Record", sheet.GetRow(0).GetCell(0).StringCellValue);
                Assert.Equal("Time", sheet.GetRow(1).GetCell(3).StringCellValue);
                Assert.Equal("1,5", sheet.GetRow(2).GetCell(1).StringCellValue);
                Assert.Equal("MΩ", sheet.GetRow(3).GetCell(2).StringCellValue);
                // LastRowNum is zero-based, so 3 means four rows.
                Assert.Equal(3, sheet.LastRowNum);
            }
            File.Delete(path);
        }
    }
}
