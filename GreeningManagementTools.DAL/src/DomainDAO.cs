/*
 * Reads and writes the basic settings of the signed-in domain over the shared domain-admin
 * connection. GetMyDomainInfo returns the raw response envelope, or null when no connection could
 * be made. UpdateDomainInfo builds a DomainInfo request in the same layout as that response and
 * sends it. If there is no connection, it returns without doing anything. Both methods go through
 * ConnectionHelper, so whichever runs first signs in with its uid and pwd.
 */
using System.Security;
using System.Text;
using System.Collections.Generic;
using FISCA.DSAClient;
using GreeningManagementTools;

namespace GreeningManagementTools.DAL
{
    class DomainDAO
    {
        /// <summary>
        /// <Response>
        ///  <DomainName>學校代號</DomainName>
        ///  <Caption>學校名稱</Caption>
        ///  <DefaultAccountLength>16</DefaultAccountLength>
        ///  <DefaultAccountType>school</DefaultAccountType>
        ///  <Logo><![CDATA[]]></Logo>
        ///  <DefaultLoginArgs><![CDATA[]]></DefaultLoginArgs>
        ///  <DynamicPackage>url</DynamicPackage>
        ///  <APUrl>url</APUrl>
        ///  <DomainUsersCount>1</DomainUsersCount>
        /// </Response>
        /// </summary>
        /// <returns></returns>
        public static Envelope GetMyDomainInfo()
        {
            Connection cn = ConnectionHelper.GetDomainAdminConnection();
            // GetDomainAdminConnection may already have shown a message box and returned null, so
            // callers must handle a null envelope.
            if (cn == null) return null;

            string service = "GetMyDomainInfo";
            Envelope req = new Envelope();

            return cn.SendRequest(service, req);
        }

        /// <summary>
        /// 修改 Domain 的基礎資訊
        /// </summary>
        /// <param name="domainName">學校代號</param>
        /// <param name="caption">學校名稱</param>
        /// <param name="accountType">預設帳號類型</param>
        /// <param name="logo">無值</param>
        /// <param name="dpUrl">url</param>
        /// <param name="apUrl">url</param>
        /// <param name="loginArgs">無值</param>
        public static void UpdateDomainInfo(string domainName, string caption, string logo, string accountType,
                                            List<string> dpUrl, List<string> apUrl, string loginArgs)
        {
            Connection cn = ConnectionHelper.GetDomainAdminConnection();
            // This check only decides whether to build the request; ConnectionHelper.SendRequest
            // below fetches the same cached connection again.
            if (cn == null) return;
            // Element order follows the GetMyDomainInfo response layout; the domain name, caption
            // and account type are escaped.
            StringBuilder req = new StringBuilder("<Request><DomainInfo>");
            req.Append(string.Format("<DomainName>{0}</DomainName>", SecurityElement.Escape(domainName)));
            req.Append(string.Format("<Caption>{0}</Caption>", SecurityElement.Escape(caption)));
            req.Append(string.Format("<DefaultAccountType>{0}</DefaultAccountType>", SecurityElement.Escape(accountType)));
            // Logo and login arguments are placed inside CDATA instead of being escaped, so any
            // markup characters in them reach the server as literal text.
            req.Append(string.Format("<Logo><![CDATA[{0}]]></Logo>", logo));
            req.Append(string.Format("<DefaultLoginArgs><![CDATA[{0}]]></DefaultLoginArgs>", loginArgs));

            req.Append("<DynamicPackage>");
            // Each URL becomes its own url element, so two URLs give two url children. An empty
            // list still sends an empty DynamicPackage element, and a null list throws in the
            // foreach.
            foreach (string url in dpUrl)
            {
                req.Append(string.Format("<url><![CDATA[{0}]]></url>", url));
            }
            req.Append("</DynamicPackage>");


            req.Append("<APUrl>");
            // Same layout as DynamicPackage, using the apUrl list.
            foreach (string url in apUrl)
            {
                req.Append(string.Format("<url><![CDATA[{0}]]></url>", url));
            }
            req.Append("</APUrl>");

            req.Append("</DomainInfo></Request>");

            string service = "UpdateDomainInfo";
            XmlHelper xml = new XmlHelper(req.ToString());
            // The response is not read, so the method gives the caller no result.
            Envelope rsp = ConnectionHelper.SendRequest(service, new Envelope(xml));
        }
    }
}
