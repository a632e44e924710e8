/*
 * Finds the serial port names Windows recorded for USB devices with a given vendor and product id
 * by walking the registry's USB enumeration tree, and turns a character code into a one-character
 * string.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Meter3349W
{
    public class Common
    {
        /// <summary>
        /// 根据VID和PID从注册表取得串口名称: the PortName under
        /// HKLM\SYSTEM\CurrentControlSet\Enum\USB\VID_xxxx&amp;PID_xxxx...\instance\Device Parameters.
        /// None found gives an empty list.
        /// </summary>
        public static List<string> ComPortNames(string VID, string PID)
        {
            List<string> comPorts = new List<string>();
            // The dot matches any one character, such as the & between the ids, and only the start
            // is anchored, so VID 0451 with PID 16AA also matches longer names that begin
            // VID_0451&PID_16AA; case is ignored.
            Regex regex = new Regex(string.Format("^VID_{0}.PID_{1}", VID, PID), RegexOptions.IgnoreCase);
            using (RegistryKey usbKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB"))
            {
                if (usbKey == null)
                {
                    return comPorts;
                }
                foreach (string device in usbKey.GetSubKeyNames())
                {
                    if (!regex.IsMatch(device))
                    {
                        continue;
                    }
                    using (RegistryKey deviceKey = usbKey.OpenSubKey(device))
                    {
                        foreach (string instance in deviceKey.GetSubKeyNames())
                        {
                            // Each instance subkey holds its own Device Parameters key; when that
                            // key is missing OpenSubKey gives null and the instance is skipped.
                            using (RegistryKey paramKey = deviceKey.OpenSubKey(instance + "\\Device Parameters"))
                            {
                                string portName = paramKey == null ? null : paramKey.GetValue("PortName") as string;
                                if (!string.IsNullOrEmpty(portName))
                                {
                                    comPorts.Add(portName);
                                }
                            }
                        }
                    }
                }
            }
            return comPorts;
        }

        /// <summary>
        /// 字符码转字符: 65 gives "A".
        /// </summary>
        public static string Chr(int code)
        {
            return ((char)code).ToString();
        }
    }
}
