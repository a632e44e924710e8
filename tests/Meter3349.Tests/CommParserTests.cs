/*
 * Feeds byte chunks to CommParser and reads the resulting event data with DataUtils. The tests
 * check that packets split across chunks wait, that stray leading bytes are dropped, that the
 * vendor event 0xFF gives up its opcode, and that reads past the end set dataErr.
 */
using Meter3349W;
using Xunit;

namespace Meter3349.Tests
{
    public class CommParserTests
    {
        /// <summary>
        /// Shared ref targets for Parse; xUnit makes a new instance of the class for each test, so
        /// they start at their defaults.
        /// </summary>
        byte type;
        ushort cmdOpcode;
        ushort eventOpcode;
        byte length;
        byte[] data;

        bool Parse(CommParser parser)
        {
            return parser.ParseData(ref type, ref cmdOpcode, ref eventOpcode, ref length, ref data);
        }

        [Fact]
        public void VendorReadEventSplitOverTwoChunksGivesTheFieldsDisplayRxCmdReads()
        {
            CommParser parser = new CommParser();
            DataUtils dataUtils = new DataUtils();
            // 04 FF, length 11, opcode 0x051B low byte first, status, conn handle, PDU length,
            // attribute handle 0x0015, then three value bytes.
            parser.EnQueueData(new byte[] { 0x04, 0xFF, 0x0B, 0x1B, 0x05, 0x00 });
            // Only 6 of the 3 + 11 = 14 bytes are queued, so the packet stays in the buffer.
            Assert.False(Parse(parser));
            parser.EnQueueData(new byte[] { 0x00, 0x00, 0x05, 0x15, 0x00, 0xD5, 0xF0, 0x00 });

            Assert.True(Parse(parser));
            Assert.Equal(0, parser.GetDataSize());
            Assert.Equal(0x04, type);
            Assert.Equal(0x00FF, cmdOpcode);
            Assert.Equal(0x051B, eventOpcode);
            // length keeps 11 although data holds only the 9 bytes left after the two opcode
            // bytes.
            Assert.Equal(0x0B, length);

            int index = 0;
            bool dataErr = false;
            Assert.Equal(0x00, dataUtils.Unload8Bits(data, ref index, ref dataErr));
            Assert.Equal(0x0000, dataUtils.Unload16Bits(data, ref index, ref dataErr, false));
            Assert.Equal(0x05, dataUtils.Unload8Bits(data, ref index, ref dataErr));
            Assert.Equal(0x0015, dataUtils.Unload16Bits(data, ref index, ref dataErr, false));
            Assert.False(dataErr);
            // DisplayRxCmd copies length - 3 - index + 1 value bytes from here.
            Assert.Equal(3, length - 3 - index + 1);
            Assert.Equal(new byte[] { 0xD5, 0xF0, 0x00 }, new[] { data[index], data[index + 1], data[index + 2] });
            Assert.Equal(index + 3, data.Length);
        }

        [Fact]
        public void CompletedPacketsEventKeepsAllItsParameters()
        {
            CommParser parser = new CommParser();
            DataUtils dataUtils = new DataUtils();
            // Event code 0x13 is not 0xFF, so no opcode is split off and data holds all five
            // parameters 01 40 00 02 01.
            parser.EnQueueData(new byte[] { 0x04, 0x13, 0x05, 0x01, 0x40, 0x00, 0x02, 0x01 });

            Assert.True(Parse(parser));
            Assert.Equal(0x0013, cmdOpcode);
            Assert.Equal(5, length);

            int index = 0;
            bool dataErr = false;
            byte bVal = 0;
            ushort dVal = 0;
            dataUtils.Unload8Bits(data, ref index, ref bVal, ref dataErr);
            Assert.Equal(0x0040, dataUtils.Unload16Bits(data, ref index, ref dataErr, false));
            dataUtils.Unload16Bits(data, ref index, ref dVal, ref dataErr, false);
            Assert.Equal(1, bVal);
            Assert.Equal(0x0102, dVal);
            Assert.False(dataErr);
        }

        [Fact]
        public void IncompletePacketWaitsAndAStrayFirstByteIsDropped()
        {
            CommParser parser = new CommParser();
            parser.EnQueueData(new byte[] { 0xAA, 0x04, 0x0E, 0x04, 0x01 });

            Assert.False(Parse(parser));
            // The first call dropped 0xAA; the remaining 04 0E 04 01 needs 3 + 4 = 7 bytes.
            Assert.Equal(4, parser.GetDataSize());
            Assert.False(Parse(parser));
            Assert.Equal(4, parser.GetDataSize());

            parser.EnQueueData(new byte[] { 0x05, 0x14, 0x00 });
            // Seven bytes are now queued, so the packet completes with its four parameter bytes.
            Assert.True(Parse(parser));
            Assert.Equal(0x000E, cmdOpcode);
            Assert.Equal(new byte[] { 0x01, 0x05, 0x14, 0x00 }, data);
        }

        [Fact]
        public void ReadingPastTheEndSetsDataErr()
        {
            DataUtils dataUtils = new DataUtils();
            byte[] data = { 0x34, 0x12, 0x56 };
            int index = 0;
            bool dataErr = false;

            Assert.Equal(0x1234, dataUtils.Unload16Bits(data, ref index, ref dataErr, false));
            // index + 1 = 3 is not below the length 3, so the read fails and index stays at 2.
            Assert.Equal(0, dataUtils.Unload16Bits(data, ref index, ref dataErr, false));
            Assert.True(dataErr);
            Assert.Equal(2, index);

            dataErr = false;
            // An index equal to the length is already past the last byte.
            index = 3;
            Assert.Equal(0, dataUtils.Unload8Bits(data, ref index, ref dataErr));
            Assert.True(dataErr);
        }
    }
}
