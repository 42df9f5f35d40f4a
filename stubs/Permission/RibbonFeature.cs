// Stand-in for the FISCA.Permission library: RibbonFeature, a permission code with its title.
namespace FISCA.Permission
{
    public class RibbonFeature
    {
        public RibbonFeature(string code, string title)
        {
            Code = code;
            Title = title;
        }

        public string Code { get; }

        public string Title { get; }

        /// <summary>The category it was added under (set by FeatureCollection.Add).</summary>
        public string Category { get; internal set; }

        /// <summary>Install folder of the module whose assembly added it; empty for the kernel's own.</summary>
        public string ModuleFolder { get; internal set; } = "";
    }
}
