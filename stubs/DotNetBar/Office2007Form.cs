// Stand-in for the DevComponents.DotNetBar UI library: Office2007Form, a form with Office 2007 chrome.
// Here it is a plain Windows Forms Form.
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public class Office2007Form : Form
    {
    }
}
