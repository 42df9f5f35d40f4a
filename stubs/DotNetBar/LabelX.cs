// Stand-in for the DevComponents.DotNetBar UI library: LabelX, a label with a styled background.
// A plain Windows Forms Label.
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public class LabelX : Label
    {
        public ElementStyle BackgroundStyle { get; } = new ElementStyle();
    }
}
