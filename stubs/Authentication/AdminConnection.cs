// Stand-in for the FISCA.Authentication library: AdminConnection, the signed-in user's session
// on the access point's "admin" contract.
using System.Xml.Linq;
using FISCA.DSAClient;
using FISCA.DSAUtil;

namespace FISCA.Authentication
{
    public class AdminConnection
    {
        internal AdminConnection(Connection connection)
        {
            Connection = connection;
        }

        public Connection Connection { get; }

        /// <summary>Calls a service of the admin contract; the response holds the answer's body.</summary>
        public IResponse SendRequest(string service, DSXmlHelper request)
        {
            Envelope response = Connection.SendRequest(service, new Envelope(request));
            return new Response(response.Body == null ? "" : response.Body.XmlString);
        }

        private class Response : IResponse
        {
            private readonly string _xml;

            public Response(string xml)
            {
                _xml = xml;
            }

            public string GetRawXml()
            {
                return _xml;
            }
        }
    }
}
