// Stand-in for the FISCA.Presentation UI library: MotherForm, the client's main window.
// A plain Windows Forms Form with a menu bar whose "開始" menu is the start menu. It restores its
// position, size and state from XPreferenceProvider["MotherForm"] when it loads and writes them
// back there when it closes (before the FormClosing handlers run, so they can save the provider).
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Linq;

namespace FISCA.Presentation
{
    public static class MotherForm
    {
        private static MainWindow _form;
        private static MenuButton _startMenu;

        /// <summary>The main window, created on first use.</summary>
        public static Form Form
        {
            get
            {
                EnsureCreated();
                return _form;
            }
        }

        public static MenuButton StartMenu
        {
            get
            {
                EnsureCreated();
                return _startMenu;
            }
        }

        public static XPreferenceProvider XPreferenceProvider { get; set; }

        /// <summary>Holds back layout while modules add their user interface.</summary>
        public static void SuspendLayout()
        {
            Form.SuspendLayout();
        }

        /// <summary>
        /// Applies a layout description and lays the window out again. The description's Title
        /// attribute, when present, becomes the window's title; layout may be null.
        /// </summary>
        public static void ResumeLayout(XElement layout)
        {
            string title = layout?.Attribute("Title")?.Value;
            if (title != null)
                Form.Text = title;
            Form.ResumeLayout(true);
        }

        private static void EnsureCreated()
        {
            if (_form != null)
                return;
            _form = new MainWindow();
            ToolStripMenuItem start = new ToolStripMenuItem("開始");
            _startMenu = new MenuButton(start);
            start.Tag = _startMenu;
            _form.MenuBar.Items.Add(start);
        }

        private class MainWindow : Form
        {
            public readonly MenuStrip MenuBar = new MenuStrip();

            public MainWindow()
            {
                Text = Application.ProductName;
                Size = new Size(1024, 700);
                StartPosition = FormStartPosition.CenterScreen;
                MainMenuStrip = MenuBar;
                Controls.Add(MenuBar);
            }

            protected override void OnLoad(EventArgs e)
            {
                XElement pref = XPreferenceProvider?["MotherForm"];
                if (pref != null)
                {
                    StartPosition = FormStartPosition.Manual;
                    Bounds = new Rectangle(
                        (int?)pref.Attribute("Left") ?? Left, (int?)pref.Attribute("Top") ?? Top,
                        (int?)pref.Attribute("Width") ?? Width, (int?)pref.Attribute("Height") ?? Height);
                    FormWindowState state;
                    if (Enum.TryParse((string)pref.Attribute("WindowState"), out state) && state != FormWindowState.Minimized)
                        WindowState = state;
                }
                base.OnLoad(e);
            }

            protected override void OnFormClosing(FormClosingEventArgs e)
            {
                if (XPreferenceProvider != null)
                {
                    Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
                    XPreferenceProvider["MotherForm"] = new XElement("MotherForm",
                        new XAttribute("Left", bounds.Left), new XAttribute("Top", bounds.Top),
                        new XAttribute("Width", bounds.Width), new XAttribute("Height", bounds.Height),
                        new XAttribute("WindowState", WindowState == FormWindowState.Minimized ? FormWindowState.Normal : WindowState));
                }
                base.OnFormClosing(e);
            }
        }
    }
}
