// Stands in for the outside library FISCA.DSAClient: finds an access point's URL by its name
// through the name service.
using System.Security;
using System.Xml.Linq;
using FISCA.DSAClient.HttpUtil;

namespace FISCA.DSAClient
{
    public static class NameResolver
    {
        private static readonly HttpManager _defaultManager = new HttpManager();

        internal const string NameServiceUrl = "http://dsns.nameservice.example/dsns/dsns";

        public static HttpManager DefaultHttpManager { get { return _defaultManager; } }

        /// <summary>The URL of the named access point; throws DSAServerException when the name is unknown.</summary>
        public static string Resolve(string accessPointName)
        {
            Connection connection = new Connection { HttpManager = DefaultHttpManager };
            connection.Connect(NameServiceUrl, "", "", "");
            Envelope rsp = connection.SendRequest("DS.NameService.GetAccessPointInfo",
                new Envelope(new XmlStringHolder("<Name>" + SecurityElement.Escape(accessPointName) + "</Name>")));

            // <Application Name="..">, its text an XML fragment <Info><Title/><AccessPoint>url</AccessPoint></Info>.
            XElement app = rsp.Body == null ? null : XElement.Parse(rsp.Body.XmlString).Element("Application");
            string url = app == null ? null : (string)XElement.Parse(app.Value).Element("AccessPoint");
            if (string.IsNullOrEmpty(url))
                throw new DSAServerException("找不到主機：" + accessPointName, "NotFound");
            return url;
        }
    }
}
