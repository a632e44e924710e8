/*
 * Decodes one frame payload into display fields: the rotary position, a four-digit reading, the
 * unit and its prefix, and status flags. The constructor copies the payload into a working list
 * and consumes it from the front. After the first five bytes are removed, indices 0 to 4 are the
 * decimal-point position, the unit, the unit prefix, flag byte 1 and flag byte 2. Each flag byte
 * is turned into an eight-character bit string and read by Flag1 or Flag2. getReturnData formats
 * the digits, and the minus sign from Flag1 is added last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DT_965Analysis
{
        public class MeterData
        {
               
                /// <summary>
                /// 取得時間
                /// </summary>
                public DateTime GetTime { get; private set; }

                /// <summary>
                /// 檔位
                /// </summary>
                public Stalls stall { get; private set; }

                /// <summary>
                /// Beep
                /// </summary>
                public bool IsBeep { get; private set; }

                /// <summary>
                /// 是否為相對值
                /// </summary>
                public bool IsREL { get; private set; }

                /// <summary>
                /// 是否為Hold
                /// </summary>
                public bool Hold { get; private set; }

                /// <summary>
                /// 是否為自動
                /// </summary>
                public bool Auto { get; private set; }

                /// <summary>
                /// DC或是AC
                /// </summary>
                public string ACorDC { get; private set; }

                /// <summary>
                /// Max/Min/AVG
                /// </summary>
                public string MaxandMin { get; private set; }

                /// <summary>
                /// Unit text from the unit byte. It is "" for code 0 and for any unlisted code.
                /// </summary>
                public string Unit { get; private set; }

                /// <summary>
                /// Prefix text from the prefix byte. Codes 5 and 6 both give "m", and "n" is
                /// cleared for °C and Ω readings.
                /// </summary>
                public string UnitSecond { get; private set; }

                /// <summary>
                /// 顯示在數位顯示器上
                /// </summary>
                public string DataValue { get; private set; }
                /// <summary>
                /// Taken from bit 5 of flag byte 1, next to Negative (bit 7) and Hold (bit 6).
                /// </summary>
                public bool LOZ { get; private set; }
                /// <summary>
                /// The current culture's decimal separator. It is inserted into the digit string so
                /// that float.TryParse, which uses the same culture, reads it as the decimal point.
                /// </summary>
                string point;
                List<byte> buffer;
                /// <summary>
                /// The sign bit (bit 7 of flag byte 1). It is applied only after DataValue is
                /// formatted, so the "-" never goes through parsing.
                /// </summary>
                bool Negative;

                /// <summary>
                /// Needs at least ten bytes, or CopyTo or an indexer throws. stall must be set
                /// before getReturnData, which checks for the CF position. GetTime is not set here
                /// and stays DateTime.MinValue until SetTime is called.
                /// </summary>
                public MeterData(byte[] bytes)
                {
                        //C#取得小數點為何物
                        point = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

                        //初始化List
                        buffer = new List<byte>();

                        buffer.AddRange(bytes);

                        //資料的第一個byte管檔位，
                        //取得檔位。
                        stall = (Stalls)buffer[0];
                        //處理完檔位，就刪去檔位的資料，以免後來轉換時強制轉型
                        //會出錯。
                        buffer.RemoveAt(0);

                        //第2,3,4,5個byte為數值，所以new個陣列，然後貼上
                        //最後在將貼上的那些數字刪除
                        //Ex.：原本的buffer的內容 1,2,4,5,3
                        //    貼上byte陣列 1,2,4,5
                        //    再刪除
                        byte[] value = new byte[4];
                        // Payload bytes 1 to 4 hold one digit code each. Byte 4 is the leftmost
                        // digit, because getValue reads the array in reverse.
                        buffer.CopyTo(0, value, 0, 4);
                        buffer.RemoveRange(0, 4);

                        //取得Unit單位，一層還無法分出來，還需第二層
                        Unit = getUnit(buffer[1]);

                        //取得UnitSecond
                        UnitSecond = getUnitSecond(buffer[2]);

                        // Prefix code 3 ("n") is dropped when the unit is temperature or
                        // resistance.
                        if (UnitSecond == "n")
                                if (Unit == "°C" || Unit == "Ω")
                                        UnitSecond = "";

                        //將剩下2個的資料(byte)轉成StringBuilder，
                        //所取出的8個位元化成StringBuilder(由於位數不足補0)
                        Flag1(bytetoSB(buffer[3]));
                        // Flag2 assigns a field only for the bit pairs it lists. A pair of 11 in
                        // bits 7–6 leaves ACorDC null, and 11 in bits 5–4 leaves Auto and IsREL
                        // false.
                        Flag2(bytetoSB(buffer[4]));

                        //取得最終資料。
                        DataValue = getReturnData(getValue(value), buffer[0]);

                        //最後來判斷是否有負號
                        boolNegative();

                }

                /// <summary>
                /// 接收此檔訊息的時間
                /// </summary>
                /// <param name="date"></param>
                public void SetTime(DateTime date)
                {
                        // The time comes from the caller; nothing in the payload is read for it.
                        GetTime = date;
                }

                /// <summary>
                /// 判斷是否有負號
                /// </summary>
                void boolNegative()
                {
                        // The sign is put in front of any result, including the "0L" form, which
                        // becomes "-0L".
                        if (Negative)
                                DataValue = "-" + DataValue;
                }

                /// <summary>
                /// 最終的數值
                /// </summary>
                /// <param name="value">原始接收的資料</param>
                /// <param name="PointPosition">小數點位置</param>
                /// <returns></returns>
                string getReturnData(string value, byte PointPosition)
                {

                        // Only an exact "0L" takes the else branch; getValue produces it only when
                        // code 10 is the rightmost digit code.
                        if (value != "0L")
                        {
                                int point_now = 0;
                                // Position codes 1–3 and 4–6 give the same count of decimals. Code
                                // 0 or any other code leaves point_now at 0, so the separator goes
                                // after the last digit and the value is formatted with no
                                // decimals. A digit string shorter than point_now gives Insert a
                                // negative index, and Insert throws.
                                switch (PointPosition)
                                {
                                        case 3:
                                        case 6:
                                                point_now = 3;
                                                break;
                                        case 2:
                                        case 5:
                                                point_now = 2;
                                                break;
                                        case 1:
                                        case 4:
                                                point_now = 1;
                                                break;
                                }

                                // The current culture's separator is inserted point_now digits
                                // from the right, then the result is reparsed and formatted. For
                                // example, "1234" with position 2 gives "12.34". Formatting to
                                // exactly point_now decimals keeps trailing zeros, so "1200" with
                                // position 2 stays "12.00". Text that does not parse, such as
                                // "----" from dash digits (code 12), is kept as it came.
                                float number;
                                if (float.TryParse(value.Insert(value.Length - point_now, point), out number))
                                        value = number.ToString("F" + point_now);
                        }
                        else
                                if (stall != Stalls.Rotary_CF_F6)
                                value = mainData(value, (byte)(4 - (PointPosition + 1)));

                        return value;
                }

                /// <summary>
                /// 取得數值的部分(0~9)
                /// </summary>
                /// <param name="list"></param>
                /// <returns></returns>
                string getValue(byte[] list)
                {
                        string outlist = "";
                        // The array is read from the last element down, so value[3] becomes the
                        // first character. Codes 0–9 append a digit and 12 appends "-". Any other
                        // code except 10 is skipped, which shortens the text.
                        for (int a = list.Length - 1; a >= 0; a--)
                                switch (list[a])
                                {
                                        case 12: outlist += "-"; break;
                                        case 1: outlist += "1"; break;
                                        case 2: outlist += "2"; break;
                                        case 3: outlist += "3"; break;
                                        case 4: outlist += "4"; break;
                                        case 5: outlist += "5"; break;
                                        case 6: outlist += "6"; break;
                                        case 7: outlist += "7"; break;
                                        case 8: outlist += "8"; break;
                                        case 9: outlist += "9"; break;
                                        case 0: outlist += "0"; break;
                                        // Code 10 replaces all the text gathered so far with "0L",
                                        // and later digits are appended after it. So codes {1, 2,
                                        // 10, 3} in value[0..3] give "0L21", and the result is
                                        // exactly "0L" only when value[0] is 10.
                                        case 10: outlist = "0L"; break;
                                }

                        return outlist;
                }


                #region ByteFixed
                /// <summary>
                /// 處理flag1
                /// </summary>
                /// <param name="sb">位元轉StringBuilder</param>
                void Flag1(StringBuilder sb)
                {
                        #region 負號
                        //負號
                        if (sb[0] == '1')
                                Negative = true;
                        else
                                Negative = false;
                        #endregion
                        #region Hold
                        //Hold
                        if (sb[1] == '1')
                                Hold = true;
                        else
                                Hold = false;
                        #endregion
                        #region LOZ
                        //LOZ
                        if (sb[2] == '1')
                                LOZ = true;
                        else
                                LOZ = false;
                        #endregion
                }

                /// <summary>
                /// 處理flag2
                /// </summary>
                /// <param name="sb">位元轉StringBuilder</param>
                void Flag2(StringBuilder sb)
                {
                        #region AC/DC 第0、1
                        // bytetoSB puts bit 7 at index 0, so this pair is bits 7–6. The pair 00
                        // gives no mark, 01 gives DC and 10 gives AC.
                        if ((sb[0].ToString() + sb[1].ToString()) == "00")
                                ACorDC = "";
                        else
                            if ((sb[0].ToString() + sb[1].ToString()) == "01")
                                ACorDC = "DC";
                        else
                            if ((sb[0].ToString() + sb[1].ToString()) == "10")
                                ACorDC = "AC";
                        #endregion
                        #region 自動測量和相對值 第2、3
                        // Bits 5–4: 01 means auto ranging and 10 means relative mode. The listed
                        // cases never set both true.
                        if ((sb[2].ToString() + sb[3].ToString()) == "00")
                        {
                                Auto = IsREL = false;
                        }
                        else
                            if ((sb[2].ToString() + sb[3].ToString()) == "01")
                        {
                                Auto = true;
                                IsREL = false;
                        }
                        else
                            if ((sb[2].ToString() + sb[3].ToString()) == "10")
                        {
                                Auto = false;
                                IsREL = true;
                        }
                        #endregion
                        #region Max/Min/AVG 第4、5
                        // Bits 3–2 select Max (01), Min (10) or AVG (11).
                        if ((sb[4].ToString() + sb[5].ToString()) == "00")
                                MaxandMin = "";
                        else
                            if ((sb[4].ToString() + sb[5].ToString()) == "01")
                                MaxandMin = "Max";
                        else
                            if ((sb[4].ToString() + sb[5].ToString()) == "10")
                                MaxandMin = "Min";
                        else
                            if ((sb[4].ToString() + sb[5].ToString()) == "11")
                                MaxandMin = "AVG";


                        // Bits 1–0 are read only when bits 3–2 are 00, so a Max/Min/AVG mark takes
                        // precedence over a Peak mark.
                        if (MaxandMin == "")
                        {
                                if ((sb[6].ToString() + sb[7].ToString()) == "00")
                                        MaxandMin = "";
                                else
                            if ((sb[6].ToString() + sb[7].ToString()) == "01")
                                        MaxandMin = "Peak Max";
                                else
                            if ((sb[6].ToString() + sb[7].ToString()) == "10")
                                        MaxandMin = "Peak Min";
                                else
                            if ((sb[6].ToString() + sb[7].ToString()) == "11")
                                        MaxandMin = "Peak AVG";
                        }
                        #endregion
                }

                #region 取得單位
                /// <summary>
                /// Also sets IsBeep, which is true only for code 6. An unlisted code returns "" and
                /// leaves IsBeep unchanged, which is false for a new object.
                /// </summary>
                string getUnit(byte b)
                {
                        string outStr = "";
                        switch (b)
                        {
                                //像是MIN,MAX,HZ,NOCAP一排功能沒有單位
                                case 0: IsBeep = false; break;
                                //AC,DC Volt
                                case 1: IsBeep = false; outStr = "V"; break;
                                //AC,DC A
                                case 2: IsBeep = false; outStr = "A"; break;
                                //歐姆
                                case 3: IsBeep = false; outStr = "Ω"; break;
                                //頻率102kHz和1.02KHz有這個問題(Hz)
                                case 4: IsBeep = false; outStr = "HZ"; break;
                                //電容
                                case 5: IsBeep = false; outStr = "F"; break;
                                //在Rotary_RSD_F4_Dio測試檔位中使用時
                                case 6: IsBeep = true; outStr = "Ω"; break;
                                //非接觸式電壓(NCV)(V)
                                case 7: IsBeep = false; outStr = "V"; break;
                                //攝氏
                                case 8: IsBeep = false; outStr = "°C"; break;
                                //華氏
                                case 9: IsBeep = false; outStr = "°F"; break;
                                //%量測
                                case 10: IsBeep = false; outStr = "%"; break;
                                default:
                                        break;
                        }

                        return outStr;
                }

                /// <summary>
                /// Returns "" for code 0 and for any unlisted code. The constructor may still clear
                /// "n" afterwards, depending on Unit.
                /// </summary>
                string getUnitSecond(byte b)
                {
                        string outStr = "";
                        switch (b)
                        {
                                case 0:

                                        break;
                                case 1:
                                        outStr = "K";
                                        break;
                                case 2:
                                        outStr = "M";
                                        break;
                                case 3:
                                        outStr = "n";
                                        break;
                                case 4:
                                        outStr = "µ";
                                        break;
                                case 5:
                                        outStr = "m";
                                        break;
                                case 6:
                                        outStr = "m";
                                        break;

                        }
                        return outStr;
                }
                #endregion


                /// <summary>
                /// Convert.ToString(b, 2) omits leading zeros, so the text is left-padded to eight
                /// characters with index 0 as bit 7. For example, 5 gives "101" and then
                /// "00000101".
                /// </summary>
                StringBuilder bytetoSB(byte b)
                {
                        StringBuilder outStringBuilder = new StringBuilder();
                        string a = Convert.ToString(b, 2);
                        a = a.Insert(0, new string('0', 8 - a.Length));
                        return outStringBuilder.Append(a);
                }

                /// <summary>
                /// Inserts a literal "." rather than the culture separator. It changes nothing when
                /// data is empty or shorter than the position, and a position equal to the length
                /// appends the dot at the end.
                /// </summary>
                string mainData(string data, byte decimalPointPosition)
                {

                        if (!(data.Length <= 0 || data.Length < decimalPointPosition))
                        {
                                data = data.Insert(decimalPointPosition, ".");
                        }

                        return data;
                }
                #endregion
        }
}
