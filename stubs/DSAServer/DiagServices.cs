// Stands in for the DSA application server: the services behind the kernel's UDS 安裝工具 (UDSInstaller)
// and 電腦授權管理 (LicenseDeviceManager) (see Server.cs). The licence service is not stood in for: this
// server refuses every licence call.
using System.Linq;
using System.Xml.Linq;

namespace DSAServer
{
    public partial class Server
    {
        /// <summary>
        /// The UDS definition: a root element whose Name attribute names the contract, holding its
        /// Service elements, each with a Name. It replaces a stored contract of that name in UDSContracts.
        /// </summary>
        [Service("UDSService.DDL.SetServices", "admin")]
        XElement SetServices(Call call)
        {
            XElement contract = call.Request;
            string name = contract == null ? "" : (string)contract.Attribute("Name") ?? "";
            if (name == "")
                throw new ServiceException(RuleBroken, "UDS 定義需有 Name (contract 名稱)。");
            if (!contract.Elements("Service").Any() || contract.Elements("Service").Any(s => string.IsNullOrEmpty((string)s.Attribute("Name"))))
                throw new ServiceException(RuleBroken, "UDS 定義需有 Service，且每個 Service 需有 Name。");

            XElement stored = Data.Element("UDSContracts");
            if (stored == null)
                Data.Add(stored = new XElement("UDSContracts"));
            stored.Elements().Where(c => (string)c.Attribute("Name") == name).Remove();
            stored.Add(new XElement("Contract", contract.Attributes(), contract.Elements()));
            Save();
            return new XElement("Response");
        }

        [Service("DS.License.GetDevices", "admin")]
        XElement GetLicenseDevices(Call call) { throw LicenseRefused(); }

        [Service("DS.License.AddDevice", "admin")]
        XElement AddLicenseDevice(Call call) { throw LicenseRefused(); }

        [Service("DS.License.RemoveDevice", "admin")]
        XElement RemoveLicenseDevice(Call call) { throw LicenseRefused(); }

        private static ServiceException LicenseRefused()
        {
            return new ServiceException(NoRight, "此伺服器不提供電腦授權。");
        }
    }
}
