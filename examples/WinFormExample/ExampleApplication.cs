/*
 * Supplies the main form that WinFormApplication asks for through GetMainForm. The fixed-size
 * window holds one centered label showing the runtime type's full name, FApplication.StartupPath,
 * and "set" or "none" for ServiceProvider. Because it uses GetType(), a subclass shows its own
 * name.
 */
using System.Drawing;
using System.Windows.Forms;
using FISCA;

namespace WinFormExample
{
    /// <summary>
    /// 範例：由 app.xml 指定、經 AppLauncher 啟動的 WinFormApplication。
    /// </summary>
    public class ExampleApplication : WinFormApplication
    {
        protected override Form GetMainForm()
        {
            Form form = new Form { Text = "WinFormExample", ClientSize = new Size(480, 160) };
            form.Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Text = string.Format("{0}\nStartupPath: {1}\nServiceProvider: {2}",
                    GetType().FullName, FApplication.StartupPath, ServiceProvider != null ? "set" : "none")
            });
            return form;
        }
    }
}
