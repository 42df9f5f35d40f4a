using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using FISCA;
using FISCA.Internal;
using FISCA.Presentation;
using Xunit;

namespace Kernel.Tests
{
    /// <summary>J7: the main window and the user's preferences.</summary>
    public class MainWindowTests
    {
        // Where LocalConfiguration keeps options/config.xml.
        private static readonly string ConfigFile = System.IO.Path.Combine(Application.StartupPath, "options\\config.xml");

        private static XElement SavedPreferences(string account)
        {
            return XElement.Load(ConfigFile).Element(XmlConvert.EncodeLocalName("UserPreference." + account));
        }

        [Fact]
        public void MainWindowShowsAndSavesThePreferencesOnClosing()
        {
            MotherForm.XPreferenceProvider = new UserPreferenceProvider("j7.window");
            var context = new FiscaAppContext();

            new FISCA.Tasks.StartMainWindow(new AppInfo(null, SystemIcons.Application, null), context).Execute();

            Form main = MotherForm.Form;
            Assert.Same(main, context.MainForm);
            Assert.True(main.Visible);

            // Cancelled after the kernel's handler ran, so the shared window stays for other tests.
            FormClosingEventHandler keep = (s, e) => e.Cancel = true;
            main.FormClosing += keep;
            main.Close();
            main.FormClosing -= keep;
            main.Hide();

            // MotherForm keeps its window in "MotherForm"; the closing handler wrote it to the file.
            Assert.Contains("MotherForm", SavedPreferences("j7.window").Value);
        }

        [Fact]
        public void PreferencesAreKeptPerUserThroughTheConfigFile()
        {
            var alice = new UserPreferenceProvider("alice@j7");
            alice["Grid"] = new XElement("Columns", new XAttribute("Width", "120"));
            alice.Save();

            Assert.Equal("120", (string)new UserPreferenceProvider("alice@j7")["Grid"].Attribute("Width"));
            Assert.Null(new UserPreferenceProvider("bob@j7")["Grid"]);
            Assert.Contains("120", SavedPreferences("alice@j7").Value);

            alice["Grid"] = null;
            alice.Save();
            Assert.Null(new UserPreferenceProvider("alice@j7")["Grid"]);
        }
    }
}
