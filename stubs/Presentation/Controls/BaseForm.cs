// Stand-in for the FISCA.Presentation UI library: Controls.BaseForm, the common base of its dialogs.
// A plain Windows Forms Form.
using System.Windows.Forms;

namespace FISCA.Presentation.Controls
{
    public class BaseForm : Form
    {
    }
}
