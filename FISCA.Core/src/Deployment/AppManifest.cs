/*
 * Holds an application's descriptive data (title, optional redirect URI, identity, description,
 * download mirrors, per-channel release digests, public key and XML signature) and moves it to and
 * from an App XML element. ToXml is the one serialization used by Save, GetDigestValue, Clone,
 * Sign and Verify. Parse is its inverse, so Clone is a ToXml-then-Parse round trip. Sign and
 * Verify both work on such a clone with Signature cleared, so the signed text is exactly ToXml of
 * the unsigned manifest. Any change to ToXml's output changes that text and breaks existing
 * signatures and digests.
 */
using System;
using System.Xml.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace FISCA.Deployment
{
    /// <summary>
    /// <para>表示一個完整的應用程式組態資訊</para>
    /// </summary>
    public class AppManifest : ICloneable
    {
        //文件名稱
        public const string StandardFileName = "app.xml";

        /// <summary>
        /// 實作 AppManifest 類別的新執行個體。
        /// </summary>
        public AppManifest()
        {
            // A new instance starts from the same defaults that Parse restores before reading, so
            // new and freshly parsed objects begin alike.
            Init();
        }

        //初始化實作。
        private void Init()
        {
            //用來初始化變數。
            Redirect = null;
            Title = string.Empty;
            Identity = null;
            // The three release digests are not reset here; Parse assigns each of them explicitly
            // instead.
            Description = string.Empty;
            // A fresh empty collection replaces any previous mirrors; ToXml writes a Mirrors
            // element only when it holds at least one entry.
            MediaMirrors = new MediaMirrorCollection();
            PublicKey = null;
            Signature = null;
        }

        /// <summary>
        /// 重導向 URI。若值為 null 或 IsRedirectRequired 為 false，則本版本未進行任何重導向操作。
        /// </summary>
        public Uri Redirect { get; private set; }

        /// <summary>
        /// 取得是否已定義重導向 URI。
        /// </summary>
        public bool IsRedirectRequired { get { return Redirect != null; } }

        /// <summary>
        /// 取得是否擁有 AppIdentity。
        /// </summary>
        public bool IsContainsIdentity { get { return Identity != null; } }

        /// <summary>
        /// 用來顯示給使用者辨認的應用程式名稱。
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 應用程式的單一辨識字串。透過 AppIdentity 解析應用程式版本資訊。
        /// </summary>
        public AppIdentity Identity { get; set; }

        /// <summary>
        /// 應用程式的簡易說明。
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 此應用程式 Alpha 版發行的數位指紋。
        /// </summary>
        public string AlphaReleaseDigest { get; set; }

        /// <summary>
        /// 此應用程式 Beta 版發行的數位指紋。
        /// </summary>
        public string BetaReleaseDigest { get; set; }

        /// <summary>
        /// 此應用程式 Stable 版發行的數位指紋。
        /// </summary>
        public string StableReleaseDigest { get; set; }

        /// <summary>
        /// 取得應用程式的傳輸鏡像集合。
        /// </summary>
        public MediaMirrorCollection MediaMirrors { get; private set; }
      
        /// <summary>
        /// 取得或設定數位簽章的公開金鑰。
        /// </summary>
        public RSAPublicKey PublicKey { get; set; }
        
        /// <summary>
        /// 取得應用程式數位簽章。
        /// </summary>
        public XElement Signature { get; private set; }

        /// <summary>
        /// 透過指定的私密金鑰，對應用程式進行數位簽章。
        /// <para>為了確保安全性，使用者必須自行以安全的方式保存與管理 RSA 私密金鑰。</para>
        /// </summary>
        public AppManifest Sign(string privateKey)
        {
            //使用 RSA 金鑰，對應用程式描述檔簽章。
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                // The key XML must contain the private parameters; only the public half is later
                // copied into the manifest.
                rsa.FromXmlString(privateKey);
                
                //建立簽署中的應用程式描述物件副本。
                AppManifest mfstClone = Clone() as AppManifest;
                // The public key is set on the copy before signing, so the key itself is covered
                // by the signature; Verify later reads it back from PublicKey.
                mfstClone.PublicKey = new RSAPublicKey(rsa.ToXmlString(false));
                // Signature is cleared so ToXml leaves it out, and the signed text matches what
                // Verify rebuilds after removing the signature.
                mfstClone.Signature = null;

                //計算數位簽章，並更新物件副本的簽章資訊。
                string sig = XmlSignUtil.ComputeSignature(rsa, mfstClone.ToXml().ToString());
                // The signature element is attached only after hashing; ToXml appends it after all
                // signed content.
                mfstClone.Signature = XElement.Parse(sig);

                // This instance keeps its own key and signature; only the returned copy is signed,
                // e.g. Sign(key).Save(path).
                return mfstClone;
            }
        }

        /// <summary>
        /// 驗證應用程式的 RSA 數位簽章。
        /// </summary>
        public bool Verify()
        {
            //公開金鑰無資料時無法進行驗證。
            if (PublicKey == null)
                return false;

            //應用程式名稱驗證
            if (this.Identity is StrongNameIdentity && this.PublicKey.PublicKeyToken != (this.Identity as StrongNameIdentity).PublicKeyToken)
                return false;

            // For a StrongNameIdentity, the check above ties the identity's token to the embedded
            // key, so a manifest re-signed with a different key fails even if the signature itself
            // is valid.
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                //載入 RSA 公開金鑰進行驗證。
                rsa.FromXmlString(this.PublicKey.ToXml().ToString());

                //複製原始的應用程式描述物件副本。
                AppManifest mfstClone = Clone() as AppManifest;

                //取出副本的簽章，再將副本的簽章欄位清除。
                XElement sign = mfstClone.Signature;
                // Clearing the signature on the clone reproduces the exact XML that Sign hashed,
                // since Sign also serialized a clone with Signature null.
                mfstClone.Signature = null;

                //將副本的簽章資料部分取出為 XML。
                XElement xml = mfstClone.ToXml();

                //驗證簽章資料。
                if (sign == null || !XmlSignUtil.CheckSignature(rsa, sign.ToString(), xml.ToString()))
                    return false;
            }
            
            // Reached only when a signature exists and checks out against the embedded public key.
            return true;
        }
        
        /// <summary>
        /// 取得應用程式描述的 SHA1 數位指紋。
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
        /// 取得指定發行版本的應用程式數位指紋。
        /// </summary>
        public string GetReleaseDigestValue(VersionOption type)
        {
            // Any value other than Stable or Beta, including Alpha, yields AlphaReleaseDigest; the
            // result is whatever was last assigned to that property, possibly null.
            if (type == VersionOption.Stable) return StableReleaseDigest;
            else if (type == VersionOption.Beta) return BetaReleaseDigest;
            else return AlphaReleaseDigest;
        }

        /// <summary>
        /// 透過 URI，下載應用程式描述檔。
        /// </summary>
        public void Load(string uri)
        {
            // XElement.Load accepts a local path or a URI; the loaded element then goes through
            // Parse, which discards all current values first.
            Parse(XElement.Load(uri));
        }

        /// <summary>
        /// 從文字資料解析應用程式描述。
        /// </summary>
        public void Parse(XElement appDesc)
        {
            //初始化應用程式描述的屬性。
            Init();

            //Manifest App
            Title = appDesc.AttributeText("Title", this.Title);

            //Redirect Uri
            string redirect = appDesc.AttributeText("Redirect");
            // A blank or missing Redirect leaves it null; a value that is not an absolute URI
            // makes the Uri constructor throw, stopping the parse part-way.
            if (!string.IsNullOrWhiteSpace(redirect)) Redirect = new Uri(redirect);

            //AppIdentity
            appDesc.GetThenAction("AppIdentity", x => { this.Identity = AppIdentity.Parse(x.Value); });

            //Description
            Description = appDesc.ElementText("Description");

            //Mirrors
            appDesc.GetThenAction("Mirrors", x =>
            {
                this.MediaMirrors = new MediaMirrorCollection();

                foreach (XElement mirror in x.Elements("Mirror"))
                {
                    // AcceptPing defaults to true when the attribute is absent, matching ToXml,
                    // which writes the attribute only for false.
                    this.MediaMirrors.Add(new MediaMirror(mirror.Value, mirror.AttributeBool("AcceptPing", true)));
                }

                // Pings start in the background as soon as the mirrors are read; callers that need
                // the round-trip times must call MediaMirrors.WaitDetectComplete. Because Clone
                // goes through Parse, each Clone, Sign and Verify of a manifest with mirrors also
                // starts a detection on the copy.
                this.MediaMirrors.DetectRoundtripTimeAsync();
            });

            //數位指紋資訊
            AlphaReleaseDigest = appDesc.ElementText("AlphaReleaseDigest");
            BetaReleaseDigest = appDesc.ElementText("BetaReleaseDigest");
            StableReleaseDigest = appDesc.ElementText("StableReleaseDigest");

            //PublicKey
            appDesc.GetThenAction("PublicKey",x =>
            {
                // ToXml wraps the key in a PublicKey element, so the RSAKeyValue child is
                // unwrapped here; the RSAPublicKey constructor also derives the token that Verify
                // compares.
                this.PublicKey = new RSAPublicKey(x.Element("RSAKeyValue").ToString());
            });

            //Signature
            this.Signature = appDesc.SelectElement("Signature", "http://www.w3.org/2000/09/xmldsig#");
        }

        /// <summary>
        /// 從文字資料解析應用程式描述。
        /// </summary>
        public void Parse(string xmlData)
        {
            // Malformed text makes XElement.Parse throw before any property is reset.
            Parse(XElement.Parse(xmlData));
        }

        /// <summary>
        /// 將應用程式描述物件儲存成檔案。
        /// </summary>
        public void Save(string file)
        {
            // The saved text is the same string GetDigestValue hashes, though Encoding.UTF8 also
            // writes a byte order mark ahead of it.
            File.WriteAllText(file, ToXml().ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// 輸出為 XML 元素。
        /// </summary>
        public XElement ToXml()
        {
            //建立應用程式描述元素。
            XElement appDesc = new XElement("App");

            // Whitespace-only text counts as absent here, so after a round trip through Clone such
            // a Title or Description becomes empty.
            if (!string.IsNullOrWhiteSpace(Title))
                appDesc.SetAttributeValue("Title", Title);

            //Redirect 屬性。
            if (Redirect != null)
                appDesc.SetAttributeValue("Redirect", Redirect.AbsoluteUri);

            //AppIdentity 屬性。
            if (Identity != null)
                appDesc.Add(Identity.ToXml());

            //Description 屬性。
            if (!string.IsNullOrWhiteSpace(Description))
                appDesc.Add(new XElement("Description", new XCData(Description)));

            //Mirrors 屬性。
            if (MediaMirrors.Count > 0)
                appDesc.Add(MediaMirrors.ToXml());

            //數位指紋資訊
            if (!string.IsNullOrWhiteSpace(AlphaReleaseDigest))
                appDesc.Add(new XElement("AlphaReleaseDigest", AlphaReleaseDigest));

            if (!string.IsNullOrWhiteSpace(BetaReleaseDigest))
                appDesc.Add(new XElement("BetaReleaseDigest", BetaReleaseDigest));

            if (!string.IsNullOrWhiteSpace(StableReleaseDigest))
                appDesc.Add(new XElement("StableReleaseDigest", StableReleaseDigest));

            //PublicKey 屬性。
            if (PublicKey != null)
                appDesc.Add(new XElement("PublicKey", PublicKey.ToXml()));

            //Signature 屬性。
            if (Signature != null)
                appDesc.Add(Signature);

            // Element order is fixed (identity, description, mirrors, digests, key, signature);
            // since signatures and digests cover this exact text, reordering or reformatting
            // invalidates those already issued.
            return appDesc;
        }

        /// <summary>
        /// 取得應用程式描述物件副本。
        /// </summary>
        public object Clone()
        {
            // Copying through XML gives an independent object with new mirror and key instances,
            // but anything ToXml does not write, such as measured mirror round-trip times or
            // whitespace-only text, is not carried over.
            AppManifest appDescClone = new AppManifest();
            appDescClone.Parse(ToXml());
            return appDescClone;
        }
    }
}
