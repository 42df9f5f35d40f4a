/*
 * Wraps SignedXml to produce and check a detached RSA signature over a whole XML string. Both
 * methods load the data the same way and reference it with an empty URI. CheckSignature therefore
 * succeeds only if the data text matches what was signed, whitespace included.
 */
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace FISCA.Deployment
{
    /// <summary>
    /// Xml 數位簽章工具。
    /// </summary>
    public static class XmlSignUtil
    {
        /// <summary>
        /// 計算 XML 數位簽章。
        /// </summary>
        public static string ComputeSignature(RSACryptoServiceProvider privateKey, string xmlData)
        {
            // PreserveWhitespace keeps whitespace in the hashed content, and a null XmlResolver
            // stops external DTDs or entities from being fetched.
            XmlDocument doc = new XmlDocument() { PreserveWhitespace = true, XmlResolver = null };
            doc.LoadXml(xmlData);

            //計算簽章。
            SignedXml signXml = new SignedXml(doc);
            // An empty URI references the whole document. With no enveloped transform, the data
            // must not contain the signature, which is why both manifests clear Signature before
            // serializing.
            signXml.AddReference(new Reference(""));
            signXml.SigningKey = privateKey;
            signXml.ComputeSignature();

            return signXml.GetXml().OuterXml;
        }

        /// <summary>
        /// 驗證 XML 數位簽章。
        /// </summary>
        public static bool CheckSignature(RSACryptoServiceProvider publicKey, string signature, string xmlData)
        {
            // 原始資料。
            XmlDocument doc = new XmlDocument() { PreserveWhitespace = true, XmlResolver = null };
            doc.LoadXml(xmlData);

            // 加入原始資料雜湊值。
            SignedXml signXml = new SignedXml(doc);
            signXml.AddReference(new Reference(""));

            //加入簽章資料。
            XmlDocument signDoc = new XmlDocument() { XmlResolver = null };
            signDoc.LoadXml(signature);
            // The loaded Signature element supplies the signed info and signature value that are
            // checked against the document given to the constructor.
            signXml.LoadXml(signDoc.DocumentElement);

            // 驗證簽章。
            return signXml.CheckSignature(publicKey);
        }
    }
}
