using System.Collections.Generic;

namespace Meter3349W
{
    /// <summary>
    /// 串口接收缓冲区。EnQueueData runs on the UI thread and GetDataSize and ParseData on the parse
    /// thread, so every access takes the lock.
    /// </summary>
    public class CommParser
    {
        private List<byte> rxBuffer = new List<byte>();
        private object rxLock = new object();

        public void EnQueueData(byte[] data)
        {
            lock (rxLock)
            {
                rxBuffer.AddRange(data);
            }
        }

        public int GetDataSize()
        {
            lock (rxLock)
            {
                return rxBuffer.Count;
            }
        }

        /// <summary>
        /// Takes one whole HCI event packet off the front: type 0x04, event code, parameter length,
        /// parameters. For the vendor event 0xFF the first two parameters are the event opcode, low
        /// byte first, and data holds the rest; length stays as sent. An incomplete packet stays
        /// for a later call, and a first byte other than 0x04 is dropped; both give false.
        /// </summary>
        public bool ParseData(ref byte type, ref ushort cmdOpcode, ref ushort eventOpcode, ref byte length, ref byte[] data)
        {
            lock (rxLock)
            {
                if (rxBuffer.Count == 0)
                {
                    return false;
                }
                //只处理事件包
                if (rxBuffer[0] != 0x04)
                {
                    rxBuffer.RemoveAt(0);
                    return false;
                }
                //包不完整，等待后续数据
                if (rxBuffer.Count < 3 || rxBuffer.Count < 3 + rxBuffer[2])
                {
                    return false;
                }

                type = rxBuffer[0];
                cmdOpcode = rxBuffer[1];
                length = rxBuffer[2];
                int start = 3;
                if (cmdOpcode == 0xFF && length >= 2)
                {
                    eventOpcode = (ushort)(rxBuffer[3] | (rxBuffer[4] << 8));
                    start = 5;
                }
                data = rxBuffer.GetRange(start, 3 + length - start).ToArray();
                rxBuffer.RemoveRange(0, 3 + length);
                return true;
            }
        }
    }
}
