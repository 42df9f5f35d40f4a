// Stands in for the outside library FISCA.DSAClient: a DSA request or response message.
namespace FISCA.DSAClient
{
    public class Envelope
    {
        public Envelope() { }

        public Envelope(IXmlable body) { Body = body as XmlStringHolder ?? new XmlStringHolder(body.XmlString); }

        /// <summary>The body's one element; null when the body is empty.</summary>
        public XmlStringHolder Body { get; set; }
    }

    /// <summary>The server refused a call; Message is the server's message.</summary>
    public class DSAServerException : System.Exception
    {
        public DSAServerException(string message, string status) : base(message) { Status = status; }

        public string Status { get; private set; }
    }

    /// <summary>A session the server handed out at sign-in; signs in again without the password.</summary>
    public class SecurityToken
    {
        public SecurityToken(string token) { Token = token; }

        public string Token { get; private set; }
    }
}
