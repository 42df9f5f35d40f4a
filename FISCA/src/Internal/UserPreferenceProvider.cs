/*
 * Keeps one account's preferences as a single XElement tree. The constructor loads it once from
 * LocalConfiguration under an encoded key, and Save writes the whole tree back. Each preference is
 * an Item child with a Name attribute that wraps one element, and the indexer reads and replaces
 * these Items. Elements are copied in and out, so callers never hold nodes of the tree. Every
 * access locks on the root.
 */
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using FISCA.Presentation;

namespace FISCA.Internal
{
    /// <summary>
    /// 個別使用者的畫面偏好設定，存在本機設定檔(options/config.xml)中，每個使用者帳號一份。
    /// 設定值先留在記憶體，Save 時才寫回設定檔。
    /// </summary>
    internal class UserPreferenceProvider : XPreferenceProvider
    {
        /// <summary>
        /// The LocalConfiguration key, e.g. account a@b gives "UserPreference.a_x0040_b".
        /// </summary>
        private string ConfigName { get; set; }

        /// <summary>
        /// Root of all Items and the lock object; it stays the same object because only the
        /// constructor assigns it.
        /// </summary>
        private XElement Preferences { get; set; }

        public UserPreferenceProvider(string userAccount)
        {
            // Accounts may hold characters an element name cannot, such as '@'.
            ConfigName = XmlConvert.EncodeLocalName("UserPreference." + userAccount);
            // With nothing stored yet, starts from an empty root, so the first Save creates the
            // entry.
            Preferences = LocalConfiguration.GetXElement(ConfigName) ?? new XElement("Preferences");
        }

        /// <summary>
        /// 取得或設定指定名稱的偏好設定；未曾設定時為 null，設為 null 則移除。
        /// </summary>
        public override XElement this[string name]
        {
            get
            {
                lock (Preferences)
                {
                    // Only the Item's first child element is the value; a missing Item gives null.
                    XElement value = FindItem(name)?.Elements().FirstOrDefault();
                    // A copy, so edits by the caller change nothing until they set it again.
                    return value == null ? null : new XElement(value);
                }
            }
            set
            {
                lock (Preferences)
                {
                    // Removing before adding leaves one Item per name when only this indexer
                    // writes them, so a null value just removes.
                    XElement item = FindItem(name);
                    if (item != null)
                        item.Remove();

                    if (value != null)
                        Preferences.Add(new XElement("Item", new XAttribute("Name", name), new XElement(value)));
                }
            }
        }

        private XElement FindItem(string name)
        {
            // Exact, case-sensitive match; an Item without Name casts to null.
            return Preferences.Elements("Item").FirstOrDefault(each => (string)each.Attribute("Name") == name);
        }

        /// <summary>
        /// 寫回本機設定檔。
        /// </summary>
        public void Save()
        {
            lock (Preferences)
                LocalConfiguration.SetXElement(ConfigName, Preferences);
        }
    }
}
