// Stands in for the DSA application server: the services the client kernel (FISCA.dll) sends for its
// module list (GlobalApp, legacy Module), server-managed modules (UDMService) and UDT tables (see Server.cs).
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace DSAServer
{
    public partial class Server
    {
        /// <summary>&lt;Request&gt;&lt;All/&gt;&lt;Condition&gt;&lt;Type&gt;..&lt;/Type&gt;..&lt;Enabled&gt;1&lt;/Enabled&gt;&lt;/Condition&gt;&lt;/Request&gt;; answers the matching App elements.</summary>
        [Service("SmartSchool.GlobalApp.GetAppList", "SmartSchool")]
        XElement GetAppList(Call call)
        {
            XElement condition = call.Request == null ? null : call.Request.Element("Condition");
            string[] types = condition == null ? new string[0] : condition.Elements("Type").Select(t => t.Value).ToArray();
            string enabled = condition == null ? null : (string)condition.Element("Enabled");
            return new XElement("Response", Data.Element("Apps").Elements("App")
                .Where(a => types.Length == 0 || types.Contains((string)a.Element("Type"), StringComparer.OrdinalIgnoreCase))
                .Where(a => enabled == null || (string)a.Element("Enabled") == enabled));
        }

        /// <summary>The legacy module list: Module elements with ModuleUrl and Status (0 release, 1 beta, 2 alpha).</summary>
        [Service("SmartSchool.Module.GetModule", "SmartSchool")]
        XElement GetModule(Call call)
        {
            return new XElement("Response", Data.Element("Modules").Elements("Module"));
        }

        /// <summary>&lt;Request&gt;&lt;App&gt;&lt;AppUrl/&gt;&lt;Type/&gt;&lt;Config/&gt;&lt;/App&gt;&lt;/Request&gt;; answers &lt;NewID&gt;.</summary>
        [Service("GlobalApp.Insert", "admin")]
        XElement InsertApp(Call call)
        {
            XElement app = call.Request.Element("App");
            string url = ((string)app.Element("AppUrl") ?? "").Trim();
            if (url == "")
                throw new ServiceException(RuleBroken, "AppUrl 不可空白。");
            if (Data.Element("Apps").Elements("App").Any(a => string.Equals((string)a.Element("AppUrl"), url, StringComparison.OrdinalIgnoreCase)))
                throw new ServiceException(RuleBroken, "模組已存在：" + url);
            int id = Data.Element("Apps").Elements("App").Select(a => (int)a.Attribute("ID")).DefaultIfEmpty(0).Max() + 1;
            Data.Element("Apps").Add(new XElement("App", new XAttribute("ID", id),
                new XElement("AppUrl", url), app.Element("Type"), new XElement("Enabled", "1"), app.Element("Config")));
            Save();
            return new XElement("Response", new XElement("NewID", id));
        }

        /// <summary>&lt;Request&gt;&lt;App&gt;&lt;ID/&gt;&lt;/App&gt;&lt;/Request&gt;</summary>
        [Service("GlobalApp.Delete", "admin")]
        XElement DeleteApp(Call call)
        {
            ExistingApp((string)call.Request.Element("App")?.Element("ID")).Remove();
            Save();
            return new XElement("Response");
        }

        /// <summary>&lt;Request&gt;&lt;App&gt;&lt;ID/&gt;&lt;Config&gt;..&lt;/Config&gt;&lt;/App&gt;..; each given element replaces the app's own.</summary>
        [Service("GlobalApp.Update", "admin")]
        XElement UpdateApp(Call call)
        {
            var changes = call.Request.Elements("App").Select(a => new { App = ExistingApp((string)a.Element("ID")), Elements = a.Elements().Where(e => e.Name != "ID").ToArray() }).ToList();
            foreach (var change in changes)
                foreach (XElement element in change.Elements)
                {
                    change.App.Elements(element.Name).Remove();
                    change.App.Add(element);
                }
            Save();
            return new XElement("Response");
        }

        private XElement ExistingApp(string id)
        {
            XElement app = Data.Element("Apps").Elements("App").FirstOrDefault(a => (string)a.Attribute("ID") == id);
            if (app == null)
                throw new ServiceException(RuleBroken, "模組不存在：ID " + id);
            return app;
        }

        /// <summary>The registered server-managed modules: &lt;Module&gt;&lt;Name/&gt;&lt;URL/&gt;&lt;Version/&gt;&lt;/Module&gt;.</summary>
        [Service("UDMService.ListModules", "admin")]
        XElement ListModules(Call call)
        {
            return new XElement("Response", Data.Element("UDMModules").Elements("Module"));
        }

        /// <summary>&lt;Request&gt;&lt;URL/&gt;&lt;/Request&gt;: reads the module definition there and registers (or re-registers) it.</summary>
        [Service("UDMService.ForceRegistry", "admin")]
        XElement ForceRegistry(Call call)
        {
            string url = (string)call.Request.Element("URL");
            XElement definition = FetchModule(url);
            string name = (string)definition.Attribute("Name");
            Data.Element("UDMModules").Elements("Module").Where(m => (string)m.Element("Name") == name).Remove();
            Data.Element("UDMModules").Add(new XElement("Module",
                new XElement("Name", name), new XElement("URL", url), new XElement("Version", (string)definition.Attribute("Version"))));
            Save();
            return new XElement("Response");
        }

        /// <summary>&lt;Request&gt;&lt;ModuleName/&gt;&lt;/Request&gt;: compares the registered version with the one at the module's URL now.</summary>
        [Service("UDMService.CheckUpdate", "admin")]
        XElement CheckUpdate(Call call)
        {
            XElement module = RegisteredModule((string)call.Request.Element("ModuleName"));
            Version current = Version.Parse((string)module.Element("Version"));
            Version latest = Version.Parse((string)FetchModule((string)module.Element("URL")).Attribute("Version"));
            return new XElement("Response",
                new XElement("HasUpdate", latest > current ? "true" : "false"),
                new XElement("CurrentVersion", current),
                new XElement("LastestVersion", latest));
        }

        /// <summary>&lt;Request&gt;&lt;ModuleName/&gt;&lt;/Request&gt;: takes the version now at the module's URL.</summary>
        [Service("UDMService.UpdateModule", "admin")]
        XElement UpdateModule(Call call)
        {
            XElement module = RegisteredModule((string)call.Request.Element("ModuleName"));
            module.SetElementValue("Version", (string)FetchModule((string)module.Element("URL")).Attribute("Version"));
            Save();
            return new XElement("Response");
        }

        private XElement RegisteredModule(string name)
        {
            XElement module = Data.Element("UDMModules").Elements("Module").FirstOrDefault(m => (string)m.Element("Name") == name);
            if (module == null)
                throw new ServiceException(RuleBroken, "模組未註冊：" + name);
            return module;
        }

        /// <summary>A module definition: a root element with the attributes Name and Version.</summary>
        private static XElement FetchModule(string url)
        {
            XElement definition;
            using (WebClient client = new WebClient())
                definition = XElement.Parse(client.DownloadString(url));
            Version version;
            if (string.IsNullOrEmpty((string)definition.Attribute("Name")) || !Version.TryParse((string)definition.Attribute("Version"), out version))
                throw new ServiceException(RuleBroken, "模組定義需有 Name 與 Version：" + url);
            return definition;
        }

        /// <summary>The UDT definition: each child element with a Name attribute is a table; it replaces a stored one of that name.</summary>
        [Service("UDTService.DDL.SetTables", "admin")]
        XElement SetTables(Call call)
        {
            XElement[] tables = call.Request == null ? new XElement[0] : call.Request.Elements().Where(t => !string.IsNullOrEmpty((string)t.Attribute("Name"))).ToArray();
            if (tables.Length == 0)
                throw new ServiceException(RuleBroken, "沒有資料表定義。");
            foreach (XElement table in tables)
            {
                Data.Element("UDTTables").Elements().Where(t => (string)t.Attribute("Name") == (string)table.Attribute("Name")).Remove();
                Data.Element("UDTTables").Add(table);
            }
            Save();
            return new XElement("Response");
        }
    }
}
