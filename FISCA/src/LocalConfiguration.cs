/*
 * Keeps named settings as child elements of one XML root, loaded once by the static constructor
 * from options\config.xml under the application's startup folder. Strings are stored as element
 * text; XML values are stored as their serialized text and parsed back on read. Every setter
 * rewrites the whole file at once. All four methods are Synchronized, which locks on the
 * LocalConfiguration type.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using FISCA;
using FISCA.DSAClient;
using FISCA.DSAUtil;
using FISCA.Presentation;
using FISCA.Permission;
using FISCA.Authentication;

namespace FISCA
{
    /// <summary>
    /// 存取存在本機端的峰資訊。
    /// </summary>
    class LocalConfiguration
    {
        private static string ConfigFile = string.Empty;

        private static XElement ConfigData = null;

        static LocalConfiguration()
        {
            ConfigFile = Path.Combine(Application.StartupPath , "options\\config.xml");

            // A missing folder is created and a missing file starts an empty Configuration root;
            // if anything fails, the settings start empty and the next setter overwrites the file.
            try
            {
                FileInfo configFileInfo = new FileInfo(ConfigFile);

                //設定檔存取目錄不存在
                if (!configFileInfo.Directory.Exists)
                    configFileInfo.Directory.Create();

                if (System.IO.File.Exists(ConfigFile))
                    ConfigData = XElement.Load(ConfigFile);
                else
                    ConfigData = new XElement("Configuration");
            }
            catch (Exception)
            {
                //某些問題導致XML組態檔無法被讀取。
                ConfigData = new XElement("Configuration");
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string GetString(string name)
        {
            return ConfigData.ElementText(name);
        }
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SetString(string name, string value)
        {
            ConfigData.SetElementValue(name, value);
            ConfigData.Save(ConfigFile);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static XElement GetXElement(string name)
        {
            // Returns null when the setting is absent; text that is present but not valid XML
            // makes XElement.Parse throw.
            if (ConfigData.Element(name) == null)
                return null;
            else
            {
                return XElement.Parse(ConfigData.ElementText(name));
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SetXElement(string name, XElement xml)
        {
            ConfigData.SetElementValue(name, xml.ToString());
            ConfigData.Save(ConfigFile);
        }

    }
}
