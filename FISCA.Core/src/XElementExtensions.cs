/*
 * Each helper looks up an attribute or child by name and returns an empty string or the caller's
 * default when it is missing. The typed helpers parse that text with TryParse, so a missing item
 * and unparsable text both fall back to the default.
 */
using System;
using System.Xml.Linq;

namespace FISCA
{
    /// <summary>
    /// 讀取 XElement 屬性與子元素的擴充方法。缺少的屬性或元素傳回空字串或指定的預設值。
    /// </summary>
    public static class XElementExtensions
    {
        public static string AttributeText(this XElement element, string name)
        {
            // An empty attribute and a missing one both give an empty string, so callers cannot
            // tell them apart.
            return element.AttributeText(name, string.Empty);
        }

        public static string AttributeText(this XElement element, string name, string defaultValue)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? defaultValue : attribute.Value;
        }

        public static string ElementText(this XElement element, string name)
        {
            XElement child = element.Element(name);
            // XElement.Value joins the text of all descendants, not only the child's direct text.
            return child == null ? string.Empty : child.Value;
        }

        /// <summary>
        /// 子元素的整數值；缺少或不是整數時為預設值。
        /// </summary>
        public static int ElementInt(this XElement element, string name, int defaultValue)
        {
            int value;
            // int.TryParse uses the current culture and allows surrounding whitespace. For
            // example, " 12 " gives 12, while "1.5" or an empty string gives the default.
            return int.TryParse(element.ElementText(name), out value) ? value : defaultValue;
        }

        /// <summary>
        /// 屬性的布林值("true"/"false"，不分大小寫)；缺少或無法解析時為預設值。
        /// </summary>
        public static bool AttributeBool(this XElement element, string name, bool defaultValue)
        {
            bool value;
            // bool.TryParse also ignores surrounding whitespace, so " True " reads as true.
            return bool.TryParse(element.AttributeText(name), out value) ? value : defaultValue;
        }

        public static int AttributeInt(this XElement element, string name, int defaultValue)
        {
            int value;
            return int.TryParse(element.AttributeText(name), out value) ? value : defaultValue;
        }

        /// <summary>
        /// 有指定名稱的子元素時，對它執行 action；沒有時什麼都不做。
        /// </summary>
        public static void GetThenAction(this XElement element, string name, Action<XElement> action)
        {
            XElement child = element.Element(name);
            if (child != null) action(child);
        }

        /// <summary>
        /// 取得指定命名空間與區域名稱的子元素，找不到時為 null。
        /// </summary>
        public static XElement SelectElement(this XElement element, string localName, string ns)
        {
            // An empty namespace string matches elements that have no namespace.
            return element.Element(XName.Get(localName, ns));
        }
    }
}
