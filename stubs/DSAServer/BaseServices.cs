// Stands in for the DSA application server: sign-in and the name service (see Server.cs).
using System;
using System.Linq;
using System.Xml.Linq;

namespace DSAServer
{
    public partial class Server
    {
        /// <summary>Signs in (the caller was checked by Server.SignIn); hands out a session when asked with RequestSessionID.</summary>
        [Service("DS.Base.Connect", "*")]
        XElement Connect(Call call)
        {
            XElement response = new XElement("Response", new XElement("UserName", call.UserName));
            if (call.Request != null && call.Request.Element("RequestSessionID") != null)
            {
                string id = Guid.NewGuid().ToString("N");
                _sessions[id] = call.UserName;
                response.Add(new XElement("SessionID", id));
            }
            return response;
        }

        [Service("DS.Base.GetMyInfo", "*")]
        XElement GetMyInfo(Call call)
        {
            if (call.User == null)
                throw new ServiceException(NoRight, "請先登入。");
            return new XElement("User",
                new XElement("Name", (string)call.User.Element("UserName")),
                new XElement("IsSysAdmin", IsSysAdmin(call.User) ? "true" : "false"));
        }

        /// <summary>Request &lt;Name&gt;access point&lt;/Name&gt;; answers its Application, or no Application for an unknown name.</summary>
        [Service("DS.NameService.GetAccessPointInfo", "*")]
        XElement GetAccessPointInfo(Call call)
        {
            string name = call.Request == null ? "" : call.Request.Value.Trim();
            XElement ap = Data.Element("AccessPoints").Elements("AccessPoint")
                .FirstOrDefault(a => string.Equals((string)a.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
            return new XElement("Response", ap == null ? null : ApplicationOf(ap));
        }

        /// <summary>Request &lt;Name&gt;keyword&lt;/Name&gt;; answers up to 10 access points whose name or title holds it.</summary>
        [Service("DS.NameService.GetTop10", "*")]
        XElement GetTop10(Call call)
        {
            string keyword = call.Request == null ? "" : call.Request.Value.Trim();
            return new XElement("Response", Data.Element("AccessPoints").Elements("AccessPoint")
                .Where(a => ((string)a.Attribute("Name")).IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0
                         || ((string)a.Element("Title") ?? "").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                .Take(10)
                .Select(ApplicationOf));
        }

        /// <summary>&lt;Application Name=".."&gt; whose text is the fragment &lt;Info&gt;&lt;Title/&gt;&lt;AccessPoint&gt;URL on this server&lt;/AccessPoint&gt;&lt;/Info&gt;.</summary>
        private XElement ApplicationOf(XElement ap)
        {
            XElement info = new XElement("Info",
                new XElement("Title", (string)ap.Element("Title")),
                new XElement("AccessPoint", BaseUrl + (string)ap.Attribute("Path")));
            return new XElement("Application", new XAttribute("Name", (string)ap.Attribute("Name")), new XCData(info.ToString(SaveOptions.DisableFormatting)));
        }
    }
}
