using System;
using System.IO.Ports;

namespace Meter3349W
{
    /// <summary>
    /// 与蓝牙适配器之间的串口(115200, 8-N-1)。Commands go out as CMDBT strings of hex pairs;
    /// each chunk that arrives is handed to fp_RxDataInd as it was read.
    /// </summary>
    public class ComManager
    {
        public enum TransmissionType
        {
            Hex
        }

        public delegate void FP_ReceiveDataInd(byte[] data, uint length);

        public SerialPort comPort;
        public TransmissionType CurrentTransmissionType = TransmissionType.Hex;
        public FP_ReceiveDataInd fp_RxDataInd;
        public MainWindow.DisplayMsgDelegate DisplayMsgCallback;

        public ComManager(string portName)
        {
            comPort = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
            comPort.DataReceived += new SerialDataReceivedEventHandler(comPort_DataReceived);
        }

        public bool OpenPort()
        {
            try
            {
                comPort.Open();
                return true;
            }
            catch (Exception ex)
            {
                if (DisplayMsgCallback != null)
                {
                    DisplayMsgCallback(MsgType.Error, string.Format("Open {0} Failed!\n{1}", comPort.PortName, ex.Message));
                }
                return false;
            }
        }

        /// <summary>
        /// Sends "01 00 FE ..." as the bytes 0x01 0x00 0xFE ...; with the port closed nothing is
        /// sent and the result is false.
        /// </summary>
        public bool WriteData(string msg)
        {
            if (!comPort.IsOpen)
            {
                return false;
            }
            try
            {
                string[] strHex = msg.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                byte[] bytes = new byte[strHex.Length];
                for (int i = 0; i < strHex.Length; i++)
                {
                    bytes[i] = Convert.ToByte(strHex[i], 16);
                }
                comPort.Write(bytes, 0, bytes.Length);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs on a thread of the serial port. A port that is pulled out while reading is left to
        /// usbRemove.
        /// </summary>
        private void comPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                byte[] buffer = new byte[comPort.BytesToRead];
                int count = comPort.Read(buffer, 0, buffer.Length);
                Array.Resize(ref buffer, count);
                if (count > 0 && fp_RxDataInd != null)
                {
                    fp_RxDataInd(buffer, (uint)count);
                }
            }
            catch
            {
            }
        }
    }
}
