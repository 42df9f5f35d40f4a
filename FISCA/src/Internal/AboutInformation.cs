/*
 * Builds a version window. It shows one list-view row for the entry program and one for the
 * assembly that contains RTContext. A kernel-module row follows when RTContext.Kernel is set, then
 * one row per entry in RTContext.Modules, each built by Row. Everything is filled in the
 * constructor, so the list shows the state at the moment the window is created.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FISCA.Presentation.Controls;

namespace FISCA.Internal
{
    /// <summary>
    /// 關於：主程式、核心與每個模組的版本。
    /// </summary>
    internal class AboutInformation : BaseForm
    {
        public AboutInformation()
        {
            Text = "關於";
            ClientSize = new Size(760, 400);
            StartPosition = FormStartPosition.CenterParent;

            ListView lvVersions = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
            };
            lvVersions.Columns.Add("名稱", 220);
            lvVersions.Columns.Add("版本", 100);
            lvVersions.Columns.Add("版本選項", 80);
            lvVersions.Columns.Add("位置", 340);

            // GetEntryAssembly returns null when the process was not started from a managed
            // executable, and that row is then left out. Both assembly rows leave the
            // version-option column blank.
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
                lvVersions.Items.Add(new ListViewItem(new[] { "主程式 (" + entry.GetName().Name + ")", entry.GetName().Version.ToString(), "", entry.Location }));

            Assembly kernel = typeof(RTContext).Assembly;
            lvVersions.Items.Add(new ListViewItem(new[] { "核心組件 (FISCA)", kernel.GetName().Version.ToString(), "", kernel.Location }));

            // The kernel module exists only when the client started with a kernel update URL; its
            // version is the one in release.xml.
            if (RTContext.Kernel != null)
                lvVersions.Items.Add(Row("核心 (" + RTContext.Kernel.Title + ")", RTContext.Kernel));

            foreach (Module module in RTContext.Modules)
                lvVersions.Items.Add(Row(module.Title, module));

            Controls.Add(lvVersions);
        }

        private static ListViewItem Row(string title, Module module)
        {
            // A local folder without app.xml has no title: its folder name stands for it.
            if (string.IsNullOrEmpty(title))
                title = Path.GetFileName(module.InstallFolder);

            // Module rows fill all four columns, including the module's version option, which
            // assembly rows have no value for.
            return new ListViewItem(new[] { title, module.CurrentVersion.ToString(), module.VersionOption.ToString(), module.InstallFolder });
        }
    }
}
