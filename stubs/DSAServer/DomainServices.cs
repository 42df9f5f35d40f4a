// Stands in for the DSA application server: the domain_admin contract's account and domain
// services, as GreeningManagementTools.DAL (AccountDAO, DomainDAO) sends them (see Server.cs).
using System.Linq;
using System.Xml.Linq;

namespace DSAServer
{
    public partial class Server
    {
        /// <summary>The fields UpdateUserInfo may set.</summary>
        private static readonly string[] UserFields = { "DisplayName", "Password", "Account_Type" };

        [Service("ListUser", "domain_admin")]
        XElement ListUser(Call call)
        {
            return new XElement("Response", Data.Element("Users").Elements("User"));
        }

        /// <summary>&lt;Request&gt;&lt;User&gt;&lt;UserName/&gt;&lt;Field&gt;..&lt;/Field&gt;&lt;/User&gt;..; all or none are added.</summary>
        [Service("AddUser", "domain_admin")]
        XElement AddUser(Call call)
        {
            XElement[] users = call.Request.Elements("User").ToArray();
            foreach (XElement user in users)
            {
                string name = ((string)user.Element("UserName") ?? "").Trim();
                if (name == "")
                    throw new ServiceException(RuleBroken, "帳號不可空白。");
                if (FindUser(name) != null || users.Count(u => string.Equals(((string)u.Element("UserName") ?? "").Trim(), name, System.StringComparison.OrdinalIgnoreCase)) > 1)
                    throw new ServiceException(RuleBroken, "帳號已存在：" + name);
                if (user.Element("Field") == null || ((string)user.Element("Field").Element("Password") ?? "") == "")
                    throw new ServiceException(RuleBroken, "密碼不可空白：" + name);
            }
            foreach (XElement user in users)
            {
                // Rights are not taken from the request (AssignAdmin grants them).
                XElement added = new XElement(user);
                added.RemoveAttributes();
                added.SetElementValue("UserName", ((string)user.Element("UserName")).Trim());
                Data.Element("Users").Add(added);
            }
            Save();
            return new XElement("Response");
        }

        /// <summary>&lt;Request&gt;&lt;User&gt;&lt;Field&gt;&lt;DisplayName&gt;..&lt;/Field&gt;&lt;Condition&gt;&lt;UserName/&gt;&lt;/Condition&gt;&lt;/User&gt;..</summary>
        [Service("UpdateUserInfo", "domain_admin")]
        XElement UpdateUserInfo(Call call)
        {
            var changes = call.Request.Elements("User").Select(u => new
            {
                User = ExistingUser((string)u.Element("Condition")?.Element("UserName")),
                Fields = u.Element("Field") == null ? new XElement[0] : u.Element("Field").Elements().ToArray(),
            }).ToList();
            foreach (XElement field in changes.SelectMany(c => c.Fields))
                if (!UserFields.Contains(field.Name.LocalName))
                    throw new ServiceException(RuleBroken, "不能修改的欄位：" + field.Name.LocalName);
            foreach (var change in changes)
                foreach (XElement field in change.Fields)
                    change.User.Element("Field").SetElementValue(field.Name, field.Value);
            Save();
            return new XElement("Response");
        }

        /// <summary>&lt;Request&gt;&lt;Condition&gt;&lt;UserName/&gt;&lt;/Condition&gt;&lt;/Request&gt;; an administrator is not removed.</summary>
        [Service("RemoveUser", "domain_admin")]
        XElement RemoveUser(Call call)
        {
            XElement user = ExistingUser((string)call.Request.Element("Condition")?.Element("UserName"));
            if (IsDomainAdmin(user) || IsSysAdmin(user))
                throw new ServiceException(RuleBroken, "不允許刪除管理員帳號：" + (string)user.Element("UserName"));
            user.Remove();
            Save();
            return new XElement("Response");
        }

        [Service("AssignAdmin", "domain_admin")]
        XElement AssignAdmin(Call call)
        {
            ExistingUser((string)call.Request.Element("UserName")).SetAttributeValue("DomainAdmin", "true");
            Save();
            return new XElement("Response");
        }

        [Service("RemoveAdmin", "domain_admin")]
        XElement RemoveAdmin(Call call)
        {
            ExistingUser((string)call.Request.Element("UserName")).SetAttributeValue("DomainAdmin", null);
            Save();
            return new XElement("Response");
        }

        [Service("GetMyDomainInfo", "domain_admin")]
        XElement GetMyDomainInfo(Call call)
        {
            return new XElement("Response", Data.Element("Domain").Elements(),
                new XElement("DomainUsersCount", Data.Element("Users").Elements("User").Count()));
        }

        /// <summary>&lt;Request&gt;&lt;DomainInfo&gt;&lt;DomainName/&gt;..; the given elements replace the stored ones. The domain name itself stays.</summary>
        [Service("UpdateDomainInfo", "domain_admin")]
        XElement UpdateDomainInfo(Call call)
        {
            XElement info = call.Request.Element("DomainInfo");
            XElement domain = Data.Element("Domain");
            if ((string)info.Element("DomainName") != (string)domain.Element("DomainName"))
                throw new ServiceException(RuleBroken, "DomainName 不符：" + (string)info.Element("DomainName"));
            foreach (XElement element in info.Elements())
            {
                if (domain.Element(element.Name) != null)
                    domain.Element(element.Name).ReplaceWith(element);
                else
                    domain.Add(element);
            }
            Save();
            return new XElement("Response");
        }

        private XElement ExistingUser(string userName)
        {
            XElement user = FindUser(userName ?? "");
            if (user == null)
                throw new ServiceException(RuleBroken, "帳號不存在：" + userName);
            return user;
        }
    }
}
