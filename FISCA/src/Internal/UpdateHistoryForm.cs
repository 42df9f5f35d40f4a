/*
 * Lists the kernel (when RTContext has one) and every module on the left. Selecting an entry loads
 * its update logs, newest first, into the upper list. Selecting a log shows its sources, messages
 * and error below. The clear button asks for a yes or no, then calls ClearUpdateLogs on the
 * selected module and reloads its logs. Reading, naming and clearing each catch their exceptions
 * and show them in the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace FISCA.Internal
{
    /// <summary>
    /// 更新歷程：核心與每個模組的更新紀錄(Module.GetUpdateLogs)，可清除所選模組的紀錄。
    /// </summary>
    internal class UpdateHistoryForm : Form
    {
        private readonly ListView lvModules;
        private readonly ListView lvLogs;
        private readonly TextBox txtDetail;

        public UpdateHistoryForm()
        {
            Text = "更新歷程";
            ClientSize = new Size(820, 520);
            StartPosition = FormStartPosition.CenterScreen;

            // MultiSelect is off, so SelectedModule never has to choose among several rows.
            lvModules = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
            lvModules.Columns.Add("模組", 250);
            lvModules.SelectedIndexChanged += delegate { ShowLogs(); };

            Button btnClear = new Button { Text = "清除紀錄", Height = 28, Dock = DockStyle.Bottom };
            btnClear.Click += delegate { ClearLogs(); };

            Panel left = new Panel { Dock = DockStyle.Left, Width = 260 };
            left.Controls.Add(lvModules);
            // The button is added after the list, so it takes the bottom of the panel and the list
            // fills the rest.
            left.Controls.Add(btnClear);

            lvLogs = new ListView { Dock = DockStyle.Top, Height = 200, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
            lvLogs.Columns.Add("時間", 140);
            lvLogs.Columns.Add("版本", 70);
            lvLogs.Columns.Add("選項", 60);
            lvLogs.Columns.Add("結果", 270);
            lvLogs.SelectedIndexChanged += delegate { ShowDetail(); };

            txtDetail = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };

            // Docking goes from the last control added to the first: the list of modules on the
            // left, the logs above, the selected log's detail in the rest.
            Controls.Add(txtDetail);
            Controls.Add(lvLogs);
            Controls.Add(left);

            // The kernel is a Module only when it was started with a kernel URL.
            List<Module> modules = new List<Module>();
            if (RTContext.Kernel != null)
                modules.Add(RTContext.Kernel);
            modules.AddRange(RTContext.Modules);
            foreach (Module module in modules)
            {
                // The kernel is recognised by reference and labelled with its URI instead of a
                // title.
                string name = module == RTContext.Kernel ? "核心 (" + module.Uri + ")" : NameOf(module);
                lvModules.Items.Add(new ListViewItem(name) { Tag = module });
            }
        }

        /// <summary>
        /// Falls back to the folder name when the title is empty. If reading Title or InstallFolder
        /// throws, it falls back to the module's URI.
        /// </summary>
        private static string NameOf(Module module)
        {
            try
            {
                string title = module.Title;
                return string.IsNullOrEmpty(title) ? Path.GetFileName(module.InstallFolder) : title;
            }
            catch (Exception)
            {
                return module.Uri;
            }
        }

        private Module SelectedModule
        {
            // Gives null when nothing is selected; it is read fresh from the list on every use.
            get { return lvModules.SelectedItems.Count == 0 ? null : (Module)lvModules.SelectedItems[0].Tag; }
        }

        private void ShowLogs()
        {
            // Clearing first means that deselecting, or a failed read, leaves no rows from the
            // previously selected module.
            lvLogs.Items.Clear();
            txtDetail.Text = string.Empty;
            if (SelectedModule == null)
                return;

            try
            {
                // Newest first.
                foreach (UpdateLog log in SelectedModule.GetUpdateLogs().Reverse())
                {
                    // The version column stays empty when the log has no release manifest or the
                    // manifest has no version.
                    string version = log.ReleaseManifest != null && log.ReleaseManifest.Version != null ? log.ReleaseManifest.Version.ToString() : "";
                    string result = log.Error != null ? "失敗：" + ErrorMessage(log) : "已下載新版本";
                    // Concatenating with "" turns the option into text, and gives an empty column
                    // when it is null.
                    lvLogs.Items.Add(new ListViewItem(new[] { log.Timestamp.ToString("yyyy/MM/dd HH:mm:ss"), version, "" + log.VersionOption, result }) { Tag = log });
                }
            }
            catch (Exception ex)
            {
                // Rows added before the exception stay, and the message goes into the detail box.
                txtDetail.Text = "無法讀取更新紀錄：" + ex.Message;
            }
        }

        private static string ErrorMessage(UpdateLog log)
        {
            // The error is ErrorReport's XML; its first Message element says what went wrong.
            var message = log.Error.Descendants().FirstOrDefault(x => x.Name.LocalName == "Message");
            return message != null ? message.Value : log.Error.Value;
        }

        private void ShowDetail()
        {
            if (lvLogs.SelectedItems.Count == 0)
                return;

            UpdateLog log = (UpdateLog)lvLogs.SelectedItems[0].Tag;
            string text = string.Format("來源：{0}\r\napp.xml：{1}\r\nrelease.xml：{2}\r\n\r\n{3}",
                log.AppUrl, log.AppManifestSource, log.ReleaseManifestSource, log.Messages.ToString().Replace("\n", "\r\n").Replace("\r\r\n", "\r\n"));
            if (log.Error != null)
                text += "\r\n錯誤：\r\n" + log.Error.ToString();
            txtDetail.Text = text;
        }

        private void ClearLogs()
        {
            Module module = SelectedModule;
            if (module == null)
                return;

            // The prompt uses the name shown in the list, so the kernel appears with its URI.
            if (MessageBox.Show("確定清除「" + lvModules.SelectedItems[0].Text + "」的更新紀錄？", Text, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;

            try
            {
                module.ClearUpdateLogs();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text);
            }
            // The logs are reloaded even after a failed clear, so the list shows what is actually
            // left.
            ShowLogs();
        }
    }
}
