using System;
using System.Xml.Linq;
using System.Security.Cryptography;

namespace FISCA.Deployment
{
    /// <summary>
    /// 表示一個 RSA 公開金鑰。
    /// </summary>
    public class RSAPublicKey
    {
        /// <summary>
        /// 取得 RSA 公開金鑰。
        /// </summary>
        private XElement PublicKey { get; set; }

        /// <summary>
        /// 初始化 RSAPublicKey 類別的執行個體。
        /// </summary>
        public RSAPublicKey(string rsaKeyValue)
        {
            PublicKey = XElement.Parse(rsaKeyValue);

            //取得公開金鑰的 SHA1 雜湊值。
            using (SHA1Managed sha1 = new SHA1Managed())
            {
                byte[] pkBytes = Convert.FromBase64String(PublicKey.ElementText("Modulus"));
                byte[] hPkBytes = sha1.ComputeHash(pkBytes);
                PublicKeyToken = BitConverter.ToString(hPkBytes, 0, 8).Replace("-", "").ToUpper();
            }
        }

        /// <summary>
        /// 取得 RSA 公開金鑰的 XElement。
        /// </summary>
        public XElement ToXml()
        {
            return PublicKey;
        }

        /// <summary>
        /// 取得 SHA-1 公開金鑰雜湊字串的前 16 位數。
        /// </summary>
        public string PublicKeyToken { get; private set; }
    }
}
