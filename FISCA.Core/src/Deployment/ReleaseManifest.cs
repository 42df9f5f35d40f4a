/*
 * Represents one release as a list of MediaFile entries plus a version, an optional entry point,
 * referenced identities and an XML signature, serialized as a Release element with a Files child.
 * ToXml and Parse are inverses, and Clone is a round trip through them. Sign and Verify both work
 * on such a clone with Signature cleared, so the signed text is exactly ToXml of the unsigned
 * release. Unlike AppManifest, the signer's public key is not stored; Verify takes it from the
 * caller. Version must be set before ToXml, and so before Save, Clone, Sign or GetDigestValue.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Linq;

namespace FISCA.Deployment
{
    /// <summary>
    /// 表示一個完整的應用程式版本描述。
    /// </summary>
    public class ReleaseManifest : List<MediaFile>, ICloneable
    {
        //文件名稱
        public const string StandardFileName = "release.xml";

        //版本類型
        public const string StableFolder = "stable";
        public const string BetaFolder = "beta";
        public const string AlphaFolder = "alpha";

        #region Constructors
        /// <summary>
        /// 初始化 ReleaseManifest 類別的新執行個體。
        /// </summary>
        public ReleaseManifest()            
        {
            Init();
        }

        //初始化實作。
        private void Init()
        {
            //用來初始化變數。
            Clear();
            Version = null;
            Signature = null;
            this.EntryPoint = null;
            // References starts as an empty collection, which ToXml omits.
            this.References = new AppIdentityCollection();
        }
        #endregion

        /// <summary>
        /// 取得或設定應用程式各版本的進入點。
        /// </summary>
        public EntryPoint EntryPoint { get; set; }

        /// <summary>
        /// 取得應用程式所需的參考組件。
        /// </summary>
        public AppIdentityCollection References { get; private set; }

        /// <summary>
        /// 取得或設定該應用程式版本描述的發行版本。
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// 取得應用程式數位簽章。
        /// </summary>
        public XElement Signature { get; private set; }

        /// <summary>
        /// 透過指定的私密金鑰，對應用程式進行數位簽章。
        /// <para>為了確保安全性，使用者必須自行以安全的方式保存與管理 RSA 私密金鑰。</para>
        /// </summary>
        public ReleaseManifest Sign(string privateKey)  
        {
            //使用 RSA 金鑰，對應用程式描述檔簽章。
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                // The key XML must contain the private parameters for ComputeSignature to succeed.
                rsa.FromXmlString(privateKey);
                
                //建立簽署中的應用程式描述物件副本。
                ReleaseManifest mfstClone = this.Clone() as ReleaseManifest;
                // Clearing any earlier signature on the copy keeps it out of the signed text, so
                // re-signing an already signed release signs the same content.
                mfstClone.Signature = null;

                //計算數位簽章，並更新物件副本的簽章資訊。
                string sig = XmlSignUtil.ComputeSignature(rsa, mfstClone.ToXml().ToString());
                mfstClone.Signature = XElement.Parse(sig);

                // This instance is left unchanged; the signature exists only on the returned copy.
                return mfstClone;
            }
        }

        /// <summary>
        /// 驗證應用程式描述檔的 RSA 數位簽章。
        /// </summary>
        public bool Verify(RSAPublicKey publicKey)
        {
            // A null publicKey throws when its XML is read rather than returning false.
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                //載入 RSA 公開金鑰進行驗證。
                rsa.FromXmlString(publicKey.ToXml().ToString());

                //複製原始的應用程式描述物件副本。
                ReleaseManifest mfstClone = this.Clone() as ReleaseManifest;

                //取出副本的簽章，再將副本的簽章欄位清除。
                XElement sign = mfstClone.Signature;
                // Serializing the clone without its signature rebuilds the same text Sign hashed;
                // a missing signature yields false below.
                mfstClone.Signature = null;

                //將副本的簽章資料部分取出為 XML。
                XElement xml = mfstClone.ToXml();

                //驗證簽章資料。
                if (sign == null || !XmlSignUtil.CheckSignature(rsa, sign.ToString(), xml.ToString()))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 取得版本描述的 SHA1 數位指紋。
        /// </summary>
        public string GetDigestValue()
        {
            //取得應用程式描述的數位指紋。
            using (SHA1Managed sha1 = new SHA1Managed())
            {
                //決定拿來運算的字串
                byte[] input = Encoding.UTF8.GetBytes(this.ToXml().ToString());

                //計算雜湊值
                return BitConverter.ToString(sha1.ComputeHash(input)).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// 透過 URI，下載應用程式版本描述檔。
        /// </summary>
        public void Load(string uri)
        {
            // Parse resets all state first, so loading replaces the file list rather than merging
            // into it.
            Parse(XElement.Load(uri));
        }

        /// <summary>
        /// 從文字資料解析應用程式描述。
        /// </summary>
        public void Parse(string text)
        {
            // Malformed text throws in XElement.Parse before the current contents are cleared.
            Parse(XElement.Parse(text));
        }

        /// <summary>
        /// 解析 XElement
        /// </summary>
        public void Parse(XElement xml)
        {
            // Init also clears the inherited file list, so parsing into an existing instance does
            // not duplicate entries.
            Init();

            //Version
            this.Version = System.Version.Parse(xml.AttributeText("Version"));

            //EntryPoint
            xml.GetThenAction("EntryPoint", x => 
            {
                this.EntryPoint = new EntryPoint(x.AttributeText("AssemblyFile"), x.AttributeText("Type"));
            });

            //References
            xml.GetThenAction("References", x =>
            {
                this.References = new AppIdentityCollection();
                foreach (XElement inref in x.Elements("AppIdentity"))
                {
                    this.References.Add(AppIdentity.Parse(inref.Value));
                }
            });
            
            //Signature
            this.Signature = xml.SelectElement("Signature", "http://www.w3.org/2000/09/xmldsig#");

            //Add Files
            this.AddRange(xml.Element("Files").Elements("File").Select(each => new MediaFile(each)));
        }

        /// <summary>
        /// 產生此版本描述的 XML 元素。
        /// </summary>
        public XElement ToXml()
        {
            //建立一個新的檔案集。
            XElement xml = new XElement("Release", new XElement("Files"));
            // Files is created first, so it comes before EntryPoint, References and Signature in
            // the output even though files are added last. It is written even when the list is
            // empty, which Parse relies on because it reads Files directly.
            XElement files = xml.Element("Files");

            //更新描述
            xml.SetAttributeValue("Version", this.Version.ToString());

            //建立 EntryPoint 元素。
            if (this.EntryPoint != null) xml.Add(this.EntryPoint.ToXml());

            //建立 References 元素。
            if (References.Count > 0) xml.Add(this.References.ToXml("References"));
            
            //加入所有檔案。
            foreach (MediaFile mf in this)
            {
                // Files are written in list order, and that order is part of the signed and hashed
                // text.
                files.Add(mf.ToXml());
            }

            //建立 Signature 元素。
            if (Signature != null) xml.Add(Signature);

            return xml;
        }

        /// <summary>
        /// 將 Release 描述檔儲存成檔案。
        /// </summary>
        public void Save(string file)
        {
            // The saved text equals what GetDigestValue hashes, preceded by a UTF-8 byte order
            // mark.
            File.WriteAllText(file, ToXml().ToString(), Encoding.UTF8);
        }

        #region ICloneable Members

        /// <summary>
        /// 建立 Release 描述檔的副本。
        /// </summary>
        public object Clone()
        {
            ReleaseManifest release = new ReleaseManifest();
            // Going through XML yields new MediaFile objects, so changing the copy's list does not
            // affect this instance.
            release.Parse(this.ToXml());
            return release;
        }

        #endregion
    }
}
