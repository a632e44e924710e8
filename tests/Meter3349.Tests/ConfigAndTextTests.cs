/*
 * Checks that a value stored by xmlConfig is read back by a fresh instance, and that
 * TxtHelper.txt2dt skips leading lines, splits on runs of white space and releases the file.
 */
using System.Data;
using System.IO;
using Meter3349W;
using Xunit;

namespace Meter3349.Tests
{
    public class ConfigAndTextTests
    {
        [Fact]
        public void ConfigValueWrittenByOneInstanceIsReadByANewOne()
        {
            new xmlConfig().WriteConfig("SamplingRateSec", "7");

            xmlConfig config = new xmlConfig();
            Assert.Equal("7", config.ReadConfig("SamplingRateSec"));
            // An unknown key reads as an empty string rather than null.
            Assert.Equal("", config.ReadConfig("NoSuchKey"));
        }

        [Fact]
        public void Txt2dtSkipsTheFirstLinesAndSplitsOnRunsOfWhiteSpace()
        {
            string path = Path.GetTempFileName();
            // The first line is a header, dropped by the skip count of 1; tabs and repeated spaces
            // both separate fields.
            File.WriteAllText(path, "No Value Unit\n1   12.34\tmV\n2 \t 0L  MΩ\n");
            DataTable dt = new DataTable();
            dt.Columns.Add("No");
            dt.Columns.Add("Value");
            dt.Columns.Add("Unit");

            TxtHelper.txt2dt(path, 1, dt);
            File.Delete(path);

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new object[] { "1", "12.34", "mV" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "2", "0L", "MΩ" }, dt.Rows[1].ItemArray);
        }

        [Fact]
        public void Txt2dtLeavesTheFileFreeAfterReadingIt()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "1 2\n");
            DataTable dt = new DataTable();
            dt.Columns.Add("No");
            dt.Columns.Add("Value");
            TxtHelper.txt2dt(path, 0, dt);
            // Opening with FileShare.None throws while any other handle is open, so success shows
            // that txt2dt closed the file.
            new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.None).Close();

            // A line with more fields than columns throws.
            File.WriteAllText(path, "1 2 3\n");
            Assert.ThrowsAny<System.Exception>(() => TxtHelper.txt2dt(path, 0, dt));
            // The same holds after txt2dt has thrown.
            new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.None).Close();
            File.Delete(path);
        }
    }
}
