// Stand-in for the FISCA.Presentation UI library: ILayoutProvider, a customization that hands
// MotherForm.ResumeLayout its layout description.
using System.Xml.Linq;

namespace FISCA.Presentation
{
    public interface ILayoutProvider
    {
        XElement LayoutDescription { get; }
    }
}
