// Stand-in for the FISCA.Permission library: RoleAclSource, the catalogue of permission codes that
// the kernel and the modules declare, grouped by category. Each feature is marked with the module
// folder (from SetModulesPath) that holds the assembly adding it.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FISCA.Permission
{
    public class RoleAclSource : IEnumerable<RibbonFeature>
    {
        public static RoleAclSource Instance { get; } = new RoleAclSource();

        private readonly Dictionary<string, FeatureCollection> _categories = new Dictionary<string, FeatureCollection>();
        private readonly List<RibbonFeature> _features = new List<RibbonFeature>();
        private List<string> _modulesPath = new List<string>();

        private RoleAclSource()
        {
        }

        /// <summary>The features of this category; the category is created on first use.</summary>
        public FeatureCollection this[string category]
        {
            get
            {
                lock (_features)
                {
                    FeatureCollection result;
                    if (!_categories.TryGetValue(category, out result))
                        _categories[category] = result = new FeatureCollection(this, category);
                    return result;
                }
            }
        }

        /// <summary>The install folders of the loaded modules.</summary>
        public void SetModulesPath(IEnumerable<string> paths)
        {
            _modulesPath = paths.Where(each => !string.IsNullOrEmpty(each)).Select(Normalize).ToList();
        }

        internal void Add(RibbonFeature feature, Assembly source)
        {
            string location = string.IsNullOrEmpty(source.Location) ? "" : Normalize(Path.GetDirectoryName(source.Location));
            feature.ModuleFolder = _modulesPath.FirstOrDefault(each => location.StartsWith(each, System.StringComparison.Ordinal)) ?? "";
            lock (_features)
                _features.Add(feature);
        }

        private static string Normalize(string path)
        {
            char sep = Path.DirectorySeparatorChar;
            return Path.GetFullPath(path.Replace('\\', sep)).TrimEnd(sep) + sep;
        }

        public IEnumerator<RibbonFeature> GetEnumerator()
        {
            lock (_features)
                return _features.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The features of one category of RoleAclSource.</summary>
    public class FeatureCollection
    {
        private readonly RoleAclSource _source;
        private readonly string _category;

        internal FeatureCollection(RoleAclSource source, string category)
        {
            _source = source;
            _category = category;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(RibbonFeature feature)
        {
            feature.Category = _category;
            _source.Add(feature, Assembly.GetCallingAssembly());
        }
    }
}
