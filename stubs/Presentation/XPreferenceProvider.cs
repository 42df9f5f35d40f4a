// Stand-in for the FISCA.Presentation UI library: XPreferenceProvider, the store where the user
// interface keeps its preferences, one XML element per name (MotherForm keeps its window in "MotherForm").
using System.Xml.Linq;

namespace FISCA.Presentation
{
    public abstract class XPreferenceProvider
    {
        /// <summary>The preference kept under this name, or null when there is none.</summary>
        public abstract XElement this[string name] { get; set; }
    }
}
