// Stand-in for the DevComponents.DotNetBar UI library: Office2007Form, a form with Office 2007 chrome.
// Here it is a plain Windows Forms Form.
using System;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public class Office2007Form : Form
    {
        /// <summary>
        /// A form that closes itself in its Load handler (as drarelix's InitStyle does) simply ends,
        /// as on .NET; Mono would go on creating the handle of the disposed form.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            try
            {
                base.SetVisibleCore(value);
            }
            catch (ObjectDisposedException) when (IsDisposed)
            {
            }
        }
    }
}
