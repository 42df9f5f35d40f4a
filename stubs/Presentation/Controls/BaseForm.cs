// Stand-in for the FISCA.Presentation UI library: Controls.BaseForm, the common base of its dialogs.
// A plain Windows Forms Form in the font its dialogs are laid out for.
using System.Drawing;
using System.Windows.Forms;

namespace FISCA.Presentation.Controls
{
    public class BaseForm : Form
    {
        public BaseForm()
        {
            this.Font = new Font("微軟正黑體", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
        }
    }
}
