/*
 * Keeps MarshalByRefObject services in a dictionary keyed by name; because the provider is itself
 * MarshalByRefObject, code in another AppDomain can look services up through a proxy.
 */
using System;
using System.Collections.Generic;

namespace FISCA
{
	/// <summary>
	/// 應用程式服務的提供者。
	/// </summary>
	public class InteropServiceProvider : MarshalByRefObject
	{
        private Dictionary<string, MarshalByRefObject> Services { get; set; }

		public InteropServiceProvider()
		{
			this.Services = new Dictionary<string, MarshalByRefObject>();
		}

		/// <summary>
		/// 取得應用程式中指定名稱的服務。
		/// </summary>
		/// <param name="name">服務名稱。</param>
		/// <returns></returns>
		public object GetService(string name)
		{
			MarshalByRefObject service;
			// An unknown name yields null; a null name makes the dictionary throw
			// ArgumentNullException.
			if (this.Services.TryGetValue(name, out service)) return service;
			else return null;
		}

		/// <summary>
		/// 註冊指定名稱的服務。
		/// </summary>
		/// <param name="name">服務名稱。</param>
		/// <param name="service">服務實體。</param>
		public void Register(string name, MarshalByRefObject service)
		{
			// Dictionary.Add throws ArgumentException on a name that is already registered, so a
			// service cannot be replaced.
			this.Services.Add(name, service);
		}
    }
}
