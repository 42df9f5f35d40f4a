// Stands in for the outside library FISCA.DSAClient: a signed-in connection to a DSA access point,
// speaking the envelope protocol (README: "The envelope protocol") over HTTP POST.
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using FISCA.DSAClient.HttpUtil;

namespace FISCA.DSAClient
{
    public class Connection
    {
        private static readonly HttpManager _defaultManager = new HttpManager();
        private string _password;

        public static HttpManager DefaultHttpManager { get { return _defaultManager; } }

        /// <summary>The transport this connection posts through.</summary>
        internal HttpManager HttpManager { get; set; } = DefaultHttpManager;

        /// <summary>Ask the server for a session at sign-in (SecurityToken).</summary>
        public bool EnableSession { get; set; }

        public string AccessPoint { get; private set; }
        public string TargetContract { get; private set; }
        public string UserName { get; private set; }
        public SecurityToken SecurityToken { get; private set; }

        /// <summary>Signs in. accessPoint is a URL or an access point name known to the name service.</summary>
        public void Connect(string accessPoint, string contract, string userName, string password)
        {
            string url = ResolveUrl(accessPoint);
            XElement body = new XElement("Request");
            if (EnableSession)
                body.Add(new XElement("RequestSessionID"));
            XElement rsp = Send(url, contract, BasicToken(userName, password), "DS.Base.Connect", body.ToString());

            AccessPoint = url;
            TargetContract = contract;
            UserName = userName;
            _password = password;
            SecurityToken = EnableSession ? new SecurityToken(rsp.Element("SessionID").Value) : null;
        }

        /// <summary>Signs in again with a session token from an earlier Connect.</summary>
        public void Connect(string accessPoint, string contract, SecurityToken token)
        {
            if (token == null)
                throw new ArgumentNullException(nameof(token));
            string url = ResolveUrl(accessPoint);
            XElement rsp = Send(url, contract, SessionToken(token), "DS.Base.Connect", "<Request/>");

            AccessPoint = url;
            TargetContract = contract;
            UserName = rsp.Element("UserName").Value;
            SecurityToken = token;
        }

        public Envelope SendRequest(string serviceName, Envelope request)
        {
            if (AccessPoint == null)
                throw new InvalidOperationException("尚未連線 (Connect)。");
            XElement token = SecurityToken != null ? SessionToken(SecurityToken) : BasicToken(UserName, _password);
            XElement body = Send(AccessPoint, TargetContract, token, serviceName, request.Body == null ? null : request.Body.XmlString);
            return new Envelope { Body = body == null ? null : new XmlStringHolder(body.ToString(SaveOptions.DisableFormatting)) };
        }

        /// <summary>The same user and session, calling another contract.</summary>
        public Connection AsContract(string contract)
        {
            return new Connection
            {
                HttpManager = HttpManager,
                EnableSession = EnableSession,
                AccessPoint = AccessPoint,
                TargetContract = contract,
                UserName = UserName,
                _password = _password,
                SecurityToken = SecurityToken,
            };
        }

        private static string ResolveUrl(string accessPoint)
        {
            if (accessPoint.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || accessPoint.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return accessPoint;
            return NameResolver.Resolve(accessPoint);
        }

        private static XElement BasicToken(string userName, string password)
        {
            return new XElement("SecurityToken", new XAttribute("Type", "Basic"),
                new XElement("UserName", userName), new XElement("Password", password));
        }

        private static XElement SessionToken(SecurityToken token)
        {
            return new XElement("SecurityToken", new XAttribute("Type", "Session"), new XElement("SessionID", token.Token));
        }

        /// <summary>Posts one envelope; returns the response body's element (or null) or throws the server's refusal.</summary>
        private XElement Send(string url, string contract, XElement token, string service, string bodyXml)
        {
            XElement body = new XElement("Body");
            if (!string.IsNullOrEmpty(bodyXml))
                body.Add(XElement.Parse(bodyXml));
            XElement envelope = new XElement("Envelope",
                new XElement("Header",
                    new XElement("TargetService", service),
                    new XElement("TargetContract", contract),
                    token),
                body);

            byte[] response = HttpManager.Post(url, Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting)));

            XElement rsp = XElement.Parse(Encoding.UTF8.GetString(response));
            XElement status = rsp.Element("Header").Element("Status");
            string code = status.Element("Code").Value;
            if (code != "0")
                throw new DSAServerException((string)status.Element("Message") ?? "", code);
            XElement rspBody = rsp.Element("Body");
            return rspBody == null ? null : rspBody.Elements().FirstOrDefault();
        }
    }
}
