/*
 * Parse splits the text at commas: the first part is the name, and every later part must be
 * PublicKeyToken=value. It returns a plain AppIdentity or a StrongNameIdentity. ToString writes
 * the same format back, and ToXml and AppIdentityCollection.ToXml wrap that text in elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace FISCA.Deployment
{
    /// <summary>
    /// 應用程式的識別名稱。文字格式為「名稱」，或強式名稱「名稱, PublicKeyToken=十六進位字串」，
    /// 如同組件名稱的寫法。
    /// </summary>
    public class AppIdentity
    {
        public AppIdentity(string name)
        {
            // A null text passed to Parse becomes an empty name and is rejected here with
            // FormatException.
            if (string.IsNullOrWhiteSpace(name)) throw new FormatException("AppIdentity 必須有名稱。");
            Name = name;
        }

        /// <summary>
        /// 應用程式名稱。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 解析識別文字；帶有 PublicKeyToken 時傳回 StrongNameIdentity。其他欄位擲回 FormatException。
        /// </summary>
        public static AppIdentity Parse(string text)
        {
            string[] parts = (text ?? string.Empty).Split(',');
            // Both parts are trimmed. For example, "Foo , PublicKeyToken = ab" gives the name
            // "Foo" and, after the constructor, the token "AB".
            string name = parts[0].Trim();
            string token = null;
            foreach (string part in parts.Skip(1))
            {
                string[] pair = part.Split('=');
                // A part with a second '=', any key other than PublicKeyToken, or an empty value
                // fails. If the token is repeated, the last one wins.
                if (pair.Length != 2 || pair[0].Trim() != "PublicKeyToken" || string.IsNullOrWhiteSpace(pair[1]))
                    throw new FormatException(string.Format("無法解析 AppIdentity：「{0}」。", text));
                token = pair[1].Trim();
            }
            if (token == null) return new AppIdentity(name);
            return new StrongNameIdentity(name, token);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// 輸出為 &lt;AppIdentity&gt;識別文字&lt;/AppIdentity&gt;。
        /// </summary>
        public XElement ToXml()
        {
            return new XElement("AppIdentity", this.ToString());
        }
    }

    /// <summary>
    /// 帶有發行者公開金鑰語彙基元的識別名稱；AppManifest.Verify 要求簽章金鑰的 PublicKeyToken 與它相同。
    /// </summary>
    public class StrongNameIdentity : AppIdentity
    {
        /// <summary>
        /// The name is validated by the base constructor before the token is upper-cased, so a null
        /// token throws NullReferenceException.
        /// </summary>
        public StrongNameIdentity(string name, string publicKeyToken) : base(name)
        {
            // RSAPublicKey.PublicKeyToken is upper-case hex.
            PublicKeyToken = publicKeyToken.ToUpperInvariant();
        }

        /// <summary>
        /// 發行者 RSA 公開金鑰 SHA-1 雜湊的前 16 位十六進位數。
        /// </summary>
        public string PublicKeyToken { get; private set; }

        public override string ToString()
        {
            // This is the same format that Parse accepts.
            return string.Format("{0}, PublicKeyToken={1}", Name, PublicKeyToken);
        }
    }

    /// <summary>
    /// AppIdentity 的集合。
    /// </summary>
    public class AppIdentityCollection : List<AppIdentity>
    {
        /// <summary>
        /// 輸出為指定名稱的元素，內含每一個 AppIdentity 元素。
        /// </summary>
        public XElement ToXml(string elementName)
        {
            // Each item contributes one AppIdentity element. An empty collection gives an element
            // with no children.
            return new XElement(elementName, this.Select(x => x.ToXml()));
        }
    }
}
