using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using FISCA;
using FISCA.Internal;
using FISCA.Presentation;
using Xunit;

namespace Kernel.Tests
{
    /// <summary>The main window and the user's preferences.</summary>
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
            MotherForm.XPreferenceProvider = new UserPreferenceProvider("test.window");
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
            Assert.Contains("MotherForm", SavedPreferences("test.window").Value);
        }

        [Fact]
        public void MainActionNamingAMissingMethodTellsTheUser()
        {
            string action = Path.Combine(RTContext.OptionsPath, "main.action");
            File.WriteAllText(action, typeof(MainWindowTests).Assembly.GetName().Name + ", " + typeof(MainWindowTests).FullName + ", Missing");
            var resolver = RTContext.AssemblyResolver;
            RTContext.AssemblyResolver = new AssemblyResolver(new List<Module>());
            var shown = new List<string>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != MotherForm.Form).ToList())
                {
                    // Mono's message box draws its text itself, keeping it in a field.
                    shown.AddRange(box.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Select(f => f.GetValue(box)).OfType<string>().Where(text => text.StartsWith("找不到")));
                    box.Close();
                }
            };
            timer.Start();
            try
            {
                new FISCA.Tasks.StartMainWindow(new AppInfo(null, SystemIcons.Application, null), new FiscaAppContext()).Execute();
            }
            finally
            {
                timer.Stop();
                // Takes the quit that Application.Exit posted, so it does not end the next test's dialog.
                Application.DoEvents();
                File.Delete(action);
                RTContext.AssemblyResolver = resolver;
            }

            // Shown on the calling thread before Application.Exit, not lost with the worker thread.
            Assert.Equal(new[] { "找不到方法：Missing" }, shown);
        }

        [Fact]
        public void PreferencesAreKeptPerUserThroughTheConfigFile()
        {
            var alice = new UserPreferenceProvider("alice@test");
            alice["Grid"] = new XElement("Columns", new XAttribute("Width", "120"));
            alice.Save();

            Assert.Equal("120", (string)new UserPreferenceProvider("alice@test")["Grid"].Attribute("Width"));
            Assert.Null(new UserPreferenceProvider("bob@test")["Grid"]);
            Assert.Contains("120", SavedPreferences("alice@test").Value);

            alice["Grid"] = null;
            alice.Save();
            Assert.Null(new UserPreferenceProvider("alice@test")["Grid"]);
        }
    }
}
