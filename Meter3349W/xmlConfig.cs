/*
 * Stores key/value settings in Config.xml in a per-user local application data folder named after
 * the entry assembly. The file has an appSettings root holding add elements with key and value
 * attributes. The constructor builds the file through IniReset when it is missing, then loads it
 * into Config. ReadConfig and IsKeyExist search that loaded copy. WriteConfig reloads from disk,
 * edits, saves and leaves Config on the fresh copy. IniReset seeds keys from the executable's own
 * appSettings and rewrites Version and Product, and IsUpdate compares the stored Version with the
 * running one.
 */
using System;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Configuration;
using System.Windows;



namespace Meter3349W
{
    public class xmlConfig
    {
        /// <summary>
        /// Full path of Config.xml. Every load and save uses it.
        /// </summary>
        public string strFileName;
        public XmlFiles Config;

        public xmlConfig()
        {
            string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string exeName = Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);
            strFileName = AppDataPath + "\\" + exeName + "\\Config.xml";
            // Only a missing file is seeded here. An existing file is loaded as is, without
            // merging new keys.
            if (!IsExist())
            {
                IniReset();
            }
            Config = new XmlFiles(strFileName);
        }

        public void WriteConfig(string key, string value)
        {
            bool isModify = false;
            // Reloading before each edit keeps changes already on disk. Replacing Config lets
            // ReadConfig see the new value at once.
            Config = new XmlFiles(strFileName);
            XmlNodeList xnl = Config.SelectSingleNode("appSettings").ChildNodes;
            foreach (XmlNode xn in xnl)
            {
                // Every child of appSettings must be an element, or this cast throws.
                XmlElement xe = (XmlElement)xn;
                string s = xe.GetAttribute("key");
                // Only the first element with a matching key is changed. An unknown key is
                // appended as a new add element below.
                if (s == key)
                {
                    xe.SetAttribute("value", value);
                    isModify = true;
                    break;
                }
            }
            if (!isModify)
            {
                CreateNode(Config, Config.SelectSingleNode("appSettings"), key, value);
            }
            Config.Save(strFileName);
        }

        public string ReadConfig(string key)
        {
            string strValue;
            XmlNodeList xnl = Config.SelectSingleNode("appSettings").ChildNodes;
            foreach (XmlNode xn in xnl)
            {
                XmlElement xe = (XmlElement)xn;
                string s = xe.GetAttribute("key");
                if (s == key)
                {
                    strValue = xe.GetAttribute("value");
                    return strValue;
                }
            }
            // A missing key gives an empty string, the same result as a key stored with an empty
            // value, such as the four seeded sampling keys.
            return "";
        }


        public bool IsExist()
        {
            if (!File.Exists(this.strFileName))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 创建XML文件
        /// </summary>
        public void CreateXmlFile()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode xmlNode = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "");
            xmlDoc.AppendChild(xmlNode);
            XmlNode appSettings = xmlDoc.CreateElement("appSettings");
            xmlDoc.AppendChild(appSettings);
            // The sampling keys start with empty values.
            CreateNode(xmlDoc, appSettings, "SamplingRateMin", "");
            CreateNode(xmlDoc, appSettings, "SamplingRateSec", "");
            CreateNode(xmlDoc, appSettings, "SamplingTimeH", "");
            CreateNode(xmlDoc, appSettings, "SamplingTimeMin", "");
            try
            {
                xmlDoc.Save(strFileName);
            }
            catch (Exception e)
            {
                // A failed save is only printed. The next WriteConfig in IniReset then fails to
                // load the absent file.
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// 创建子节点
        /// </summary>
        /// <param name="xmlDoc">父节点所在的XmlDocument</param>
        /// <param name="parentNode">新增子节点的父节点</param>
        /// <param name="key">要增加子节点的key</param>
        /// <param name="value">要增加子节点的value</param>
        public void CreateNode(XmlDocument xmlDoc, XmlNode parentNode, string key, string value)
        {
            // Passing a null namespace makes the element a plain unqualified add element.
            XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "add", null);
            XmlElement xe = (XmlElement)node;
            xe.SetAttribute("key", key);
            xe.SetAttribute("value", value);
            parentNode.AppendChild(node);
        }

        /// <summary>
        /// 判断某个key是否存在
        /// </summary>
        /// <param name="key">要判断的key值</param>
        public bool IsKeyExist(string key)
        {
            XmlNodeList xnl = Config.SelectSingleNode("appSettings").ChildNodes;
            foreach (XmlNode xn in xnl)
            {
                XmlElement xe = (XmlElement)xn;
                string s = xe.GetAttribute("key");
                if (s == key)
                {
                    return true;
                }
            }
            return false;
        }

        public void IniReset()
        {
            // Builds the same folder as the constructor. The two paths must stay in step, since
            // the file is saved to strFileName inside this folder.
            string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string exeName = Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);
            string exeDir = AppDataPath + "\\" + exeName;
            if (!Directory.Exists(exeDir))
            {
                Directory.CreateDirectory(exeDir);
            }
 
            //文件变更
            if (IsExist()==false)
            {
                CreateXmlFile();
                // Reads the executable's own .config file. Each key costs one WriteConfig, so
                // every key means a full load, edit and save of Config.xml.
                Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                foreach (string key in cfa.AppSettings.Settings.AllKeys)
                {
                    WriteConfig(key, cfa.AppSettings.Settings[key].Value);
                }

                //写入版本信息
                string strVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                string strProduct = Assembly.GetExecutingAssembly().GetName().Name;
                WriteConfig("Version", strVersion);
                WriteConfig("Product", strProduct);

            }
            else
            {
                Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                foreach (string key in cfa.AppSettings.Settings.AllKeys)
                {
                    // On an existing file only absent keys are added, so stored values survive
                    // while keys new to the shipped config appear.
                    if (!IsKeyExist(key))
                    {
                        WriteConfig(key, cfa.AppSettings.Settings[key].Value);
                    }
                }

                //写入版本信息
                string strVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                string strProduct = Assembly.GetExecutingAssembly().GetName().Name;
                // Version and Product are rewritten on every reset, so IsUpdate returns false for
                // the running version right afterwards.
                WriteConfig("Version", strVersion);
                WriteConfig("Product", strProduct);
            }
            // Config is assigned by the WriteConfig calls above, even when the constructor has not
            // yet set it, so this save has a document to write.
            Config.Save(strFileName);
        }


        /// <summary>
        /// 判断是否更新重置ini文件
        /// </summary>
        /// <returns></returns>
        public bool IsUpdate()
        {
            // A fresh instance reads the stored Version from disk. Versions compare number by
            // number, so 1.10 is after 1.9. A missing or unreadable Version gives null, and any
            // version compares greater than it.
            xmlConfig ini = new xmlConfig();
            Version PreVersion;
            Version.TryParse(ini.ReadConfig("Version"), out PreVersion);
            Version Current = Assembly.GetExecutingAssembly().GetName().Version;
            if (Current.CompareTo(PreVersion) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

    }

}
