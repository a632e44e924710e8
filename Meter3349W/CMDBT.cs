/*
 * Builds the space-separated hex command strings sent over the serial link. Init, scan and
 * scan-cancel are fixed strings. The methods fill a 16-bit handle or a device address into a fixed
 * prefix. Handles are written low byte first, and address parts are written in reverse of their
 * colon-separated order.
 */
using System;

namespace Meter3349W
{
    public class CMDBT
    {




        public static  string BTInit = "01 00 FE 26 08 05 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00" +
" 00 00 00 00 00 00 00 00 00 00 00 00 01 00 00 00 ";

        //寻找设备
        public static  string BTScan = "01 04 FE 03 03 01 00";

        //取消扫描
        public static  string BTScanCancel = "01 05 FE 00";


    

  

        /// <summary>
        /// Each byte becomes two lowercase hex digits, and the low byte is placed first. For handle
        /// 0x0102, low8 is 02 and high8 is 01, so the string becomes "01 92 FD 06 02 01 15 00 01
        /// 00".
        /// </summary>
        public static string BTWriteChar(ushort handle = 0x0000)
        {

            byte high8 = (byte)((handle >> 8) & 0xff);
            byte low8 = (byte)(handle & 0xff);

            string strHigh = Convert.ToString(high8, 16).PadLeft(2, '0');
            string strLow = Convert.ToString(low8, 16).PadLeft(2, '0');
            

            string strWrite = string.Format("01 92 FD 06 {0} {1} 15 00 01 00", strLow, strHigh);

            return strWrite;

        }


 
        /// <summary>
        /// The address type is written as a decimal number padded to two digits. The address parts
        /// follow in reverse, so "11:22:33:44:55:66" becomes "66 55 44 33 22 11". If anything
        /// throws, the text built so far is returned.
        /// </summary>
        public static string BTEstablish(LinkSlave linkSlave)
        {
            string str = "01 09 FE 09 00 00";
             

            try
            {

                //add type
                str = str + " " +  ((int)linkSlave.addrType).ToString().PadLeft(2,'0');

                string[] strMac = linkSlave.addrBDA.Split(':');

                for (int i = 0; i < strMac.Length; i++)
                {
                    str = str + " " + strMac[strMac.Length - 1 - i]; 
                }

            }
            catch
            {
            }
            
            
            return str;
        }



        /// <summary>
        /// Uses the same low-then-high order as BTWriteChar and ends with the fixed 13 byte. With
        /// the default handle 0 the string ends "00 00 13".
        /// </summary>
        public static string BTTerminateLink(ushort handle = 0x0000)
        {

            byte high8 = (byte)((handle >> 8) & 0xff);
            byte low8 = (byte)(handle & 0xff);

            string strHigh = Convert.ToString(high8, 16).PadLeft(2, '0');
            string strLow = Convert.ToString(low8, 16).PadLeft(2, '0');
            


            string str = "01 0A FE 03 ";
            str += strLow + " ";
            str += strHigh;
            str += " 13";
           // conn_handle (2)
            // reason (1)

            return str;
        }


    }
}
