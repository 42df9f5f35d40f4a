/*
 * Maps service names to objects: Register replaces any entry with the same name, Discover returns
 * null for unknown names, and GetServiceList builds a new ServiceInfo list on each call. Names
 * compare case-sensitively, and nothing here locks, so ServiceProvider serializes the calls.
 */
using System.Collections.Generic;
using FISCA.DSAClient;
using FISCA.Net;

namespace FISCA
{
    internal class ServiceHolder
    {

        private Dictionary<string, object> _services = new Dictionary<string,object>();

        public void Register(string name, object service)
        {
            _services[name] = service;            
        }

        public object Discover(string name)
        {
            if (_services.ContainsKey(name))
                return _services[name];
            else
                return null;
        }

        public bool Exists(string name)
        {
            return _services.ContainsKey(name);
        }

        public List<ServiceInfo> GetServiceList()
        {
            List<ServiceInfo> retVal = new List<ServiceInfo>();
            foreach (var entry in _services)
                retVal.Add(new ServiceInfo(entry.Key, entry.Value));
                    
            return retVal;
        }
    }
}
