/*
 * Reassembles frames of the meter's serial protocol from incoming byte chunks and raises
 * DataChange with a decoded MeterData for each complete frame. addByte appends to a shared buffer
 * and calls ProcessData. ProcessData drops bytes until the header D5 F0 leads, reads a big-endian
 * payload length, checks that the end byte is 0x0D, and hands the payload to MeterData. An
 * incomplete frame stays buffered until later calls bring the rest.
 */
using System;
using System.Collections.Generic;

namespace DT_965Analysis
{
	/// <summary>
	/// Rotary switch positions. The first payload byte is cast to this type, so a byte with no
	/// listed name gives an unnamed enum value rather than an error.
	/// </summary>
	public enum Stalls
	{
		Rotary_ACV_F1 = 1,
		Rotary_DCV_F2 = 0x02,
		Rotary_mV_F3_DC = 0x03,
		Rotary_RSD_F4 = 0x04,
		Rotary_CAP_F5 = 0x05,
		Rotary_CF_F6 = 0x06,
		Rotary_I6000uA_F8_DC = 0x07,
		Rotary_I600mA_F8_DC = 0x08,
		Rotary_I10A_F8_DC = 0x9,
		Rotary_imapercentum_F10 = 0xA,
		Rotary_mV_F3_AC = 0xB,
		Rotary_RSD_F4_Dio = 0xF,
		Rotary_VAC_F1_HZ = 0x10,
		Rotary_VAC_F1_LO = 0x11,
		Rotary_I6000uA_F8_AC = 0x12,
		Rotary_I600mA_F8_AC = 0x13,
		Rotary_I10A_F8_AC = 0x14,
		Rotary_VACLOZ_F7_DC = 0x15,
		Rotary_VACLOZ_F7_AC = 0x16,
		Rotary_RSD_F4_CON = 0x20
	}
   
	public class DT_965Analysis
	{
                /// <summary>
                /// 取得資料的委派
                /// </summary>
                public delegate void DataChangeDelegate(MeterData data);
                /// <summary>
                /// 當有資料過來時觸發事件
                /// </summary>
                public event DataChangeDelegate DataChange;

                /// <summary>
                /// Holds bytes received but not yet consumed; index 0 is the candidate start of the
                /// next frame.
                /// </summary>
                List<byte> buffer;
                public DT_965Analysis()
                {
                        buffer = new List<byte>();
                }


                /// <summary>
                /// Handlers of DataChange run synchronously inside this call, once for each
                /// complete frame now in the buffer.
                /// </summary>
                public void addByte(byte[] bytes)
                {
                        buffer.AddRange(bytes);
                        ProcessData();
                }


                public void ProcessData()
                {
                        // Scanning stops with two bytes left, so a header split across two chunks
                        // is kept for the next call.
                        while (buffer.Count > 2 && (buffer[0] != 0xD5 || buffer[1] != 0xF0))
                                buffer.RemoveAt(0);
                        if (buffer.Count > 4)
                        {
                                // Bytes 2 and 3 are passed swapped so that, on a little-endian
                                // machine, byte 2 is the high byte; for example 00 0A gives 10.
                                // The frame is then header (2), length (2), payload (length) and
                                // 0x0D, which is length + 5 bytes in all.
                                int length = BitConverter.ToInt16(new byte[] {  buffer[3],buffer[2]}, 0);

                                // A length of 0x8000 or more reads as negative: the header is
                                // taken as false, its first byte is dropped and the search
                                // starts again.
                                if (length < 0)
                                {
                                        buffer.RemoveAt(0);
                                        ProcessData();
                                        return;
                                }

                                // With fewer than length + 5 bytes buffered, nothing is removed
                                // and the frame waits for more data.
                                if (buffer.Count >= length + 5)
                                        if (buffer[length + 4] == 0x0D)
                                        {
                                                byte[] data = new byte[length];
                                                buffer.CopyTo(4, data, 0, data.Length);
                                                // Only this frame is removed; bytes after its end
                                                // byte are kept and parsed next.
                                                buffer.RemoveRange(0, length + 5);
                                                // A payload shorter than the ten bytes MeterData
                                                // reads makes its constructor throw. The frame has
                                                // already been removed by then, so the exception
                                                // leaves addByte with the buffer positioned after
                                                // it.
                                                MeterData d = new MeterData(data);

                                                if (DataChange != null)
                                                        DataChange(d);
                                                // The recursive call parses any further complete
                                                // frame already in the buffer.
                                                ProcessData();
                                        }
                                        else
                                        {
                                                // On a bad end byte the header is taken as false:
                                                // its first byte is dropped and the search starts
                                                // again.
                                                buffer.RemoveAt(0);
                                                ProcessData();
                                        }
                        }
                }

	}
}
