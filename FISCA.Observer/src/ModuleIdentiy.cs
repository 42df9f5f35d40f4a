using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FISCA.Observer
{
    /// <summary>
    /// 動態模組的識別資訊。
    /// </summary>
    public class ModuleIdentiy
    {
        /// <summary>
        /// 模組的標題。
        /// </summary>
        public string ModuleTitle { get; set; }

        /// <summary>
        /// 模組的 Uri。
        /// </summary>
        public string ModuleUri { get; set; }

        /// <summary>
        /// 模組的版本。
        /// </summary>
        public string ModuleVersion { get; set; }

        /// <summary>
        /// 模組的進入點。
        /// </summary>
        public MethodBase EntryPoint { get; set; }

        /// <summary>
        /// Keyed by entry method, so the registry holds one identity per MethodBase. It is static
        /// and shared by every caller.
        /// </summary>
        private static Dictionary<MethodBase, ModuleIdentiy> _DicModuleIdentiy = new Dictionary<MethodBase, ModuleIdentiy>();

        /// <summary>
        /// 加入模組辨識資訊。
        /// </summary>
        /// <param name="title"></param>
        /// <param name="uri"></param>
        /// <param name="version"></param>
        /// <param name="entryPoint"></param>
        public static void Add(string title, string uri, string version, MethodBase entryPoint)
        {
            // A repeated registration for the same entry method is ignored, so the first title,
            // address and version always stay.
            if (!_DicModuleIdentiy.ContainsKey(entryPoint))
            {
                // A null entryPoint throws here, because Dictionary rejects null keys.
                _DicModuleIdentiy.Add(entryPoint, new ModuleIdentiy() { ModuleTitle = title, ModuleUri = uri, ModuleVersion = version, EntryPoint = entryPoint });
            }
        }

        /// <summary>
        /// 查找模組辨識資訊。
        /// </summary>
        /// <param name="entryPoint">模組的進入點。</param>
        /// <returns>為 null 代表找不到符合進入點的模組辨識資訊。</returns>
        public static ModuleIdentiy Lookup(MethodBase entryPoint)
        {
            // Lookup is called for every stack frame on each Log call, so most calls come back
            // empty and return null.
            if (_DicModuleIdentiy.ContainsKey(entryPoint))
            {
                return _DicModuleIdentiy[entryPoint];
            }
            return null;
        }
    }
}
