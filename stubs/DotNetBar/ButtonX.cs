// Stand-in for the DevComponents.DotNetBar UI library: ButtonX, a styled button.
// A plain Windows Forms Button that keeps its colour scheme and style.
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public class ButtonX : Button
    {
        public eButtonColor ColorTable { get; set; } = eButtonColor.BlueWithBackground;

        public eDotNetBarStyle Style { get; set; } = eDotNetBarStyle.Office2007;
    }
}
