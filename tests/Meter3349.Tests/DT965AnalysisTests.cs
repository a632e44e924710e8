/*
 * Builds meter frames byte by byte and feeds them in chunks to DT_965Analysis, collecting each
 * reading its DataChange event raises. The tests cover a frame split across reads, noise before
 * the header, two frames in one read, a wrong end byte, and over-limit and dash digits.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using DT_965Analysis;
using Xunit;

namespace Meter3349.Tests
{
    public class DT965AnalysisTests
    {
        // D5 F0, a big-endian length of 10, the ten data bytes, then the 0x0D end byte.
        static byte[] Frame(byte stall, byte[] digits, byte point, byte unit, byte prefix, byte flag1, byte flag2, byte end = 0x0D)
        {
            // The length 0x000A counts the stall, four digits, point, unit, prefix and both flags;
            // with the header and end byte a frame is 15 bytes.
            List<byte> frame = new List<byte> { 0xD5, 0xF0, 0x00, 0x0A, stall };
            frame.AddRange(digits);
            frame.AddRange(new byte[] { point, unit, prefix, flag1, flag2, end });
            return frame.ToArray();
        }

        static List<MeterData> Feed(params byte[][] chunks)
        {
            List<MeterData> readings = new List<MeterData>();
            // A fresh analysis for each call, so no partial frame carries over between Feed calls.
            DT_965Analysis.DT_965Analysis analysis = new DT_965Analysis.DT_965Analysis();
            analysis.DataChange += readings.Add;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // addByte runs under the invariant culture, so any culture-dependent number formatting
            // it does uses a dot; the caller's culture is restored in finally even if it throws.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                foreach (byte[] chunk in chunks)
                {
                    analysis.addByte(chunk);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            return readings;
        }

        [Fact]
        public void FrameSplitOverTwoReadsGivesOneDecodedReading()
        {
            // Digits 1234 (least significant first), point 2, V with the m prefix; flag1: negative
            // and hold; flag2: DC and auto.
            byte[] frame = Frame((byte)Stalls.Rotary_DCV_F2, new byte[] { 4, 3, 2, 1 }, 2, 1, 5, 0xC0, 0x50);

            // The first 7 bytes end after digits 4 and 3, so the frame completes only on the
            // second call.
            List<MeterData> readings = Feed(frame.Take(7).ToArray(), frame.Skip(7).ToArray());

            MeterData data = Assert.Single(readings);
            Assert.Equal(Stalls.Rotary_DCV_F2, data.stall);
            // Digits 4, 3, 2, 1 read as 1234, point 2 gives 12.34, and the negative flag adds the
            // sign.
            Assert.Equal("-12.34", data.DataValue);
            Assert.Equal("m", data.UnitSecond);
            Assert.Equal("V", data.Unit);
            Assert.Equal("DC", data.ACorDC);
            Assert.True(data.Auto);
            Assert.True(data.Hold);
            Assert.False(data.IsREL);
            Assert.Equal("", data.MaxandMin);
        }

        [Fact]
        public void BytesBeforeTheHeaderAreSkipped()
        {
            // flag2: AC and relative; the Ω prefix "n" is dropped.
            byte[] frame = Frame((byte)Stalls.Rotary_RSD_F4, new byte[] { 0, 0, 5, 0 }, 1, 3, 3, 0x00, 0xA0);
            // The skipped bytes include a lone 0xD5 followed by 0x33 rather than 0xF0.
            byte[] noisy = new byte[] { 0x01, 0xD5, 0x33 }.Concat(frame).ToArray();

            MeterData data = Assert.Single(Feed(noisy));
            // Digits 0, 0, 5, 0 read as 0500 and point 1 gives 50.0, without the leading zero.
            Assert.Equal("50.0", data.DataValue);
            Assert.Equal("", data.UnitSecond);
            Assert.Equal("Ω", data.Unit);
            Assert.Equal("AC", data.ACorDC);
            Assert.True(data.IsREL);
            Assert.False(data.Auto);
            Assert.False(data.Hold);
        }

        [Fact]
        public void FramesThatShareAReadAreAllReported()
        {
            byte[] first = Frame((byte)Stalls.Rotary_DCV_F2, new byte[] { 1, 0, 0, 0 }, 0, 1, 0, 0, 0);
            byte[] second = Frame((byte)Stalls.Rotary_DCV_F2, new byte[] { 2, 0, 0, 0 }, 0, 1, 0, 0, 0);

            Assert.Equal(new[] { "1", "2" }, Feed(first.Concat(second).ToArray()).Select(d => d.DataValue));
            // The six bytes taken from the second frame end after its stall byte and first digit,
            // so the first call yields only the first reading.
            Assert.Equal(new[] { "1", "2" }, Feed(first.Concat(second.Take(6)).ToArray(), second.Skip(6).ToArray()).Select(d => d.DataValue));
        }

        [Fact]
        public void FrameWithAWrongEndByteRaisesNothing()
        {
            Assert.Empty(Feed(Frame((byte)Stalls.Rotary_DCV_F2, new byte[] { 1, 0, 0, 0 }, 0, 1, 0, 0, 0, 0x0C)));
        }

        [Fact]
        public void OverLimitDigitGivesOL()
        {
            MeterData data = Assert.Single(Feed(Frame((byte)Stalls.Rotary_RSD_F4, new byte[] { 10, 10, 10, 10 }, 0, 3, 2, 0, 0)));
            Assert.Equal("0L", data.DataValue);
            Assert.Equal("MΩ", data.UnitSecond + data.Unit);
        }

        [Fact]
        public void DashDigitsAreShownAsTheyCame()
        {
            MeterData data = Assert.Single(Feed(Frame((byte)Stalls.Rotary_DCV_F2, new byte[] { 12, 12, 12, 12 }, 2, 1, 0, 0, 0)));
            Assert.Equal("----", data.DataValue);
        }
    }
}
