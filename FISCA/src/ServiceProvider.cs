/*
 * Exposes one process-wide ServiceHolder created by the static constructor. Each public method is
 * Synchronized, which for static methods locks on the ServiceProvider type, so registrations and
 * lookups from different threads run one at a time.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace FISCA
{
    /// <summary>
    /// 功能模組服務管理員。
    /// </summary>
    public static class ServiceProvider
    {
        private static ServiceHolder Holder { get; set; }

        static ServiceProvider()
        {
            Holder = new ServiceHolder();
        }

        /// <summary>
        /// 註冊服務。
        /// </summary>
        /// <param name="name">服務名稱。</param>
        /// <param name="service">服務實體。</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Register(string name, object service)
        {
            // A repeated name only prints a warning; the new service still replaces the old one,
            // so the last registration wins. Calling Exists here re-enters the same lock, which
            // the thread that holds it is allowed to do.
            if (Exists(name))
                RTOut.WriteLine(string.Format("有兩個模組提供「{0}」服務，可能有模組衝突的狀況。", name));

            Holder.Register(name, service);
        }

        /// <summary>
        /// 取得指定的服務。
        /// </summary>
        /// <param name="name">服務名稱。</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static object Discover(string name)
        {
            return Holder.Discover(name);
        }

        /// <summary>
        /// 判斷指定的服務是否已註冊。
        /// </summary>
        /// <param name="name">服務名稱。</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool Exists(string name)
        {
            return Holder.Exists(name);
        }

        /// <summary>
        /// 取得目前系統內所有已註冊的服務。
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static List<ServiceInfo> GetServiceList()
        {
            return Holder.GetServiceList();
        }
    }
}
