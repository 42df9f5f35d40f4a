// Stands in for the outside library FISCA.DSAUtil: request building for the DSA admin services.
using System.Xml.Linq;
using FISCA.DSAClient;

namespace FISCA.DSAUtil
{
    /// <summary>A request document that starts as an empty root element.</summary>
    public class DSXmlHelper : XmlHelper
    {
        public DSXmlHelper(string rootName) : base(new XElement(rootName).ToString()) { }
    }

    /// <summary>A service's answer.</summary>
    public interface IResponse
    {
        /// <summary>The response body as XML text.</summary>
        string GetRawXml();
    }
}
