/*
 * Brings a module named by a URL up to date on the server, in the background. AutoManaged
 * downloads the module description and reads its name, then looks that name up in the server's
 * module list. The list is fetched once through UDMService.ListModules on the admin connection and
 * cached. A listed module is updated when CheckUpdate reports a newer version; an unlisted one is
 * registered by URL. Errors from the background work are appended to ServerModuleFail.txt and
 * never reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using FISCA.DSAClient;
using FISCA.DSAUtil;
using System.Threading.Tasks;
using FISCA.Net;
using System.IO;
using System.Runtime.CompilerServices;
using FISCA.Authentication;

namespace FISCA
{
    public static class ServerModule
    {
        /// <summary>
        /// 啟用系統端自動管理機制。
        /// </summary>
        /// <param name="moduleUrl"></param>
        public static void AutoManaged(string moduleUrl)
        {
            RTOut.WriteLine(string.Format("自動管理：{0}", moduleUrl));

            try
            {

                // The work runs on a task, so AutoManaged returns at once; exceptions thrown
                // inside it surface only through the continuation, not through the catch below.
                Task.Factory.StartNew(delegate()
                    {
                        HttpClient client = new HttpClient();
                        // Downloads the description, decodes it as UTF-8 and reads the root's Name
                        // attribute; that name must match a key in Modules exactly, since the
                        // dictionary uses the default case-sensitive comparer.
                        string moduleName = XElement.Parse(Encoding.UTF8.GetString(client.Get(moduleUrl))).Attribute("Name").Value;

                        if (Modules.ContainsKey(moduleName))
                        {
                            if (CheckUpdate(moduleName).HasNewVersion)
                                Update(moduleName);
                        }
                        else
                        {
                            Registry(moduleUrl);
                        }

                    }).ContinueWith(delegate(Task task)
                    {
                        // task.Exception is set when the first task faulted; each inner exception
                        // is logged as its own entry.
                        if (task.Exception != null)
                            foreach (var item in task.Exception.InnerExceptions)
                            {
                                OutputException(item);
                            }                        
                    });
                
            }
            catch (Exception ex)
            {
                OutputException(ex);
            }
        }

        private static void OutputException(Exception ex)
        {
            // Appends to ServerModuleFail.txt in UTF-8, with each entry under a line showing the
            // current local time.
            using (StreamWriter sw = new StreamWriter(Path.Combine(RTContext.BaseDirectory, "ServerModuleFail.txt"), true, Encoding.UTF8))
            {
                sw.WriteLine(string.Format("========== {0} ==========", DateTime.Now.ToString()));
                sw.WriteLine(ErrorReport.Generate(ex));
            }
        }

        private static Dictionary<string, XElement> _modules;

        /// <summary>
        /// Filled on first access; Synchronized on a static member locks on the ServerModule type,
        /// so concurrent tasks list the modules only once. This code never refreshes the cache
        /// afterwards.
        /// </summary>
        private static Dictionary<string, XElement> Modules
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (_modules == null)
                    ListModules();

                return _modules;
            }
        }

        private class VersionStatus
        {
            public VersionStatus(XElement verData)
            {
                // bool.Parse accepts "true" or "false" in any case; a missing element or a value
                // that cannot be parsed throws, and AutoManaged logs the exception.
                HasNewVersion = bool.Parse(verData.Element("HasUpdate").Value);
                Current = Version.Parse(verData.Element("CurrentVersion").Value);
                Lastest = Version.Parse(verData.Element("LastestVersion").Value);
            }

            public bool HasNewVersion { get; private set; }
            public Version Current { get; private set; }
            public Version Lastest { get; private set; }
        }

        private static void ListModules()
        {
            // Kept only once the whole list is read, so a failed listing is tried again next time.
            Dictionary<string, XElement> list = new Dictionary<string, XElement>();

            DSXmlHelper helper = new DSXmlHelper("Request");
            IResponse ret = DSAServices.AdminConnection.SendRequest("UDMService.ListModules", helper);

            XElement modules = XElement.Parse(ret.GetRawXml());
            // Each child of the response root is keyed by its Name element; a duplicate name makes
            // Add throw, and the whole listing fails.
            foreach (XElement module in modules.Elements())
                list.Add(module.Element("Name").Value, module);

            _modules = list;
        }

        private static void Registry(string url)
        {
            DSXmlHelper helper = new DSXmlHelper("Request");
            helper.AddElement(".", "URL", url);

            // The returned response is not read.
            DSAServices.AdminConnection.SendRequest("UDMService.ForceRegistry", helper);
        }

        private static VersionStatus CheckUpdate(string moduleName)
        {
            DSXmlHelper helper = new DSXmlHelper("Request");
            helper.AddElement(".", "ModuleName", moduleName);

            IResponse ret = DSAServices.AdminConnection.SendRequest("UDMService.CheckUpdate", helper);

            return new VersionStatus(XElement.Parse(ret.GetRawXml()));
        }

        private static void Update(string moduleName)
        {
            DSXmlHelper helper = new DSXmlHelper("Request");
            helper.AddElement(".", "ModuleName", moduleName);

            DSAServices.AdminConnection.SendRequest("UDMService.UpdateModule", helper);
        }
    }

}
