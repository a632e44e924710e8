/*
 * Checks the hex command strings CMDBT builds: the address type byte comes before the link address
 * in reverse byte order, and a 16-bit handle such as 0x1234 is sent as 34 12.
 */
using Meter3349W;
using Xunit;

namespace Meter3349.Tests
{
    public class CMDBTTests
    {
        [Fact]
        public void EstablishSendsTheTypeThenTheAddressReversed()
        {
            LinkSlave slave = new LinkSlave();
            slave.addrBDA = "AA:BB:CC:DD:EE:FF";
            slave.addrType = GAP_AddrType.Static;

            Assert.Equal("01 09 FE 09 00 00 01 FF EE DD CC BB AA", CMDBT.BTEstablish(slave));
        }

        [Fact]
        public void WriteCharAndTerminateSendTheHandleLowByteFirst()
        {
            Assert.Equal("01 92 FD 06 34 12 15 00 01 00", CMDBT.BTWriteChar(0x1234));
            Assert.Equal("01 0A FE 03 34 12 13", CMDBT.BTTerminateLink(0x1234));
        }
    }
}
