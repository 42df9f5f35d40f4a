/*
 * Builds a dialog with two lists. The first holds the modules running in this client; their
 * version, version option and state are redrawn every second from the Module objects. The second
 * holds the apps registered on the server and is reloaded after every change. A local update is
 * started through UpdateManager.UpdateAsync, and the returned request is kept per module so a
 * failed one can show its error. Every server change goes through ChangeApps, which first makes
 * sure the session is a system administrator, signing in again if needed with an account checked
 * on a separate connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using FISCA.Authentication;
using FISCA.DSAClient;
using FISCA.Presentation.Controls;

namespace FISCA.Internal
{
    /// <summary>
    /// 管理加值模組：本機的模組 (版本、版本選項、狀態，立即更新一個模組)，以及伺服器上登錄的模組
    /// (新增、移除、設定版本選項)。Changing the server's list needs a system administrator: when the
    /// signed-in user is none, an administrator's account is asked for first.
    /// </summary>
    internal class ModuleManager : BaseForm
    {
        /// <summary>
        /// The combo box lists these in this order and preselects index 0, "Stable". The selected
        /// string is sent to the server exactly as written here.
        /// </summary>
        internal static readonly string[] VersionOptions = { "Stable", "Beta", "Alpha" };

        /// <summary>
        /// Holds the last UpdateRequest started from this dialog for each module, and a newer
        /// update of the same module replaces it. Only StateOf reads it, to show a request's error.
        /// Entries stay for the life of the form.
        /// </summary>
        private readonly Dictionary<Module, UpdateRequest> Updates = new Dictionary<Module, UpdateRequest>();
        private readonly ListView lvModules;
        private readonly ListView lvApps;
        private readonly TextBox txtUrl;
        private readonly ComboBox cboOption;
        private readonly Timer timer;

        public ModuleManager()
        {
            Text = "管理加值模組";
            ClientSize = new Size(860, 560);
            StartPosition = FormStartPosition.CenterParent;

            // 本機模組
            lvModules = NewListView(new[] { "名稱", "版本", "版本選項", "狀態", "網址" }, new[] { 180, 80, 70, 200, 300 });
            // Adds one row per module in RTContext.Modules order and stores the module in Tag,
            // which RefreshModules and UpdateSelected cast back. Columns 1 to 3 start empty and
            // are filled by the RefreshModules call right after.
            foreach (Module module in RTContext.Modules)
                lvModules.Items.Add(new ListViewItem(new[] { ModuleName(module), "", "", "", module.Uri }) { Tag = module });
            RefreshModules();

            Button btnUpdate = new Button { Text = "立即更新", AutoSize = true };
            btnUpdate.Click += delegate { UpdateSelected(); };
            GroupBox grpModules = NewGroup("本機模組", lvModules, btnUpdate);

            // 伺服器上的模組
            lvApps = NewListView(new[] { "編號", "網址", "類型", "版本選項" }, new[] { 60, 480, 110, 80 });
            txtUrl = new TextBox { Width = 420 };
            cboOption = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
            cboOption.Items.AddRange(VersionOptions);
            cboOption.SelectedIndex = 0;

            Button btnInsert = new Button { Text = "新增", AutoSize = true };
            Button btnDelete = new Button { Text = "移除", AutoSize = true };
            Button btnOption = new Button { Text = "設定版本選項", AutoSize = true };
            // The ready flag is computed at click time, so an empty or whitespace-only URL makes
            // the click do nothing. The lambda runs only inside ChangeApps, after the
            // administrator check.
            btnInsert.Click += delegate { ChangeApps(() => Module.InsertApp(txtUrl.Text.Trim(), (string)cboOption.SelectedItem), txtUrl.Text.Trim() != ""); };
            // ToList takes the selection before deleting, and DeleteApp is called once per ID. If
            // one call throws, the rest are skipped, ChangeApps shows the error, and the reload
            // drops the rows already deleted.
            btnDelete.Click += delegate { ChangeApps(() => SelectedAppIds().ToList().ForEach(Module.DeleteApp), lvApps.SelectedItems.Count > 0); };
            // Every selected app gets the same option, sent in a single request.
            btnOption.Click += delegate { ChangeApps(() => Module.UpdateAppVersionOption(VersionOptionRequest(SelectedAppIds(), (string)cboOption.SelectedItem)), lvApps.SelectedItems.Count > 0); };

            // The label's top margin of 8 lines its text up with the text box beside it in the
            // flow bar.
            GroupBox grpApps = NewGroup("伺服器上的模組 (下次啟動時生效)", lvApps,
                new Label { Text = "網址", AutoSize = true, Margin = new Padding(3, 8, 0, 0) }, txtUrl, cboOption, btnInsert, btnDelete, btnOption);
            RefreshApps();

            grpApps.Dock = DockStyle.Bottom;
            grpApps.Height = 240;
            Controls.Add(grpModules);
            Controls.Add(grpApps);

            // An update runs on a worker thread and marks the module's folder (IsDownloading);
            // the states are read again every second.
            timer = new Timer { Interval = 1000 };
            timer.Tick += delegate { RefreshModules(); };
            timer.Start();
            // Stopping the timer here means RefreshModules no longer runs once the form is closed.
            FormClosed += delegate { timer.Stop(); };
        }

        /// <summary>
        /// Columns and widths are paired by index, so widths needs at least as many entries as
        /// columns.
        /// </summary>
        private static ListView NewListView(string[] columns, int[] widths)
        {
            ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
            for (int i = 0; i < columns.Length; i++)
                list.Columns.Add(columns[i], widths[i]);
            return list;
        }

        /// <summary>
        /// The bar is added after the list. WinForms docks the control added last first, so the bar
        /// takes its 34 pixels at the bottom and the list fills the rest.
        /// </summary>
        private static GroupBox NewGroup(string title, ListView list, params Control[] commands)
        {
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
            bar.Controls.AddRange(commands);

            GroupBox group = new GroupBox { Text = title, Dock = DockStyle.Fill };
            group.Controls.Add(list);
            group.Controls.Add(bar);
            return group;
        }

        private static string ModuleName(Module module)
        {
            // A local folder without app.xml has no title: its folder name stands for it.
            string title = module.Title;
            return string.IsNullOrEmpty(title) ? Path.GetFileName(module.InstallFolder) : title;
        }

        /// <summary>
        /// The first matching condition wins, in this order: downloading, the request's error, an
        /// update downloaded and waiting for restart, not installed, loaded, not loaded. For
        /// example, a loaded module whose last update failed shows the failure, not 已載入. A null
        /// request just skips the error check. The no-auto-update note is appended to whichever
        /// state was chosen.
        /// </summary>
        internal static string StateOf(Module module, UpdateRequest request)
        {
            string state;
            if (module.IsDownloading)
                state = "更新中";
            else if (request != null && request.Progress.Error != null)
                state = "更新失敗：" + request.Progress.Error.Message;
            else if (module.IsCommitUpdatePadding)
                state = "已下載新版，重新啟動後套用";
            else if (!module.IsAvailable)
                state = "未安裝";
            else if (module.IsLoaded)
                state = "已載入";
            else
                state = "未載入";

            if (!module.IsAutoUpdate)
                state += " (不自動更新)";
            return state;
        }

        /// <summary>
        /// Each call reads fresh values from the Module objects; it runs from the constructor,
        /// every timer tick and after UpdateSelected. Only columns 1 to 3 change; the name and URL
        /// stay as first written.
        /// </summary>
        private void RefreshModules()
        {
            foreach (ListViewItem item in lvModules.Items)
            {
                Module module = (Module)item.Tag;
                UpdateRequest request;
                Updates.TryGetValue(module, out request);

                item.SubItems[1].Text = module.CurrentVersion.ToString();
                item.SubItems[2].Text = module.VersionOption.ToString();
                item.SubItems[3].Text = StateOf(module, request);
            }
        }

        /// <summary>
        /// Only the first selected row is used. A module already marked as downloading is skipped,
        /// so no second request starts while the first is still running.
        /// </summary>
        private void UpdateSelected()
        {
            if (lvModules.SelectedItems.Count == 0)
                return;

            Module module = (Module)lvModules.SelectedItems[0].Tag;
            if (module.IsDownloading)
                return;

            // Local modules have no source to update from: UpdateAsync gives null for them.
            UpdateRequest request = UpdateManager.UpdateAsync(module, true);
            if (request == null)
                MessageBox.Show("本機模組沒有更新來源。", Text);
            else
                Updates[module] = request;

            RefreshModules();
        }

        /// <summary>
        /// The list is rebuilt from the server on each call. Each app element gives its ID
        /// attribute, its AppUrl and Type elements, and Config/Content/VersionOption. The
        /// null-conditional chain turns a missing Config, Content or VersionOption into an empty
        /// string. SelectedAppIds reads the first column back as the app's ID.
        /// </summary>
        private void RefreshApps()
        {
            lvApps.Items.Clear();
            foreach (XElement app in Module.ListGlobalApps().Elements())
            {
                lvApps.Items.Add(new ListViewItem(new[]
                {
                    app.AttributeText("ID"),
                    app.ElementText("AppUrl"),
                    app.ElementText("Type"),
                    (string)app.Element("Config")?.Element("Content")?.Element("VersionOption") ?? "",
                }));
            }
        }

        /// <summary>
        /// The query is lazy, so the selection is read only when it is enumerated. For the option
        /// button that happens inside VersionOptionRequest while the change runs.
        /// </summary>
        private IEnumerable<string> SelectedAppIds()
        {
            return lvApps.SelectedItems.Cast<ListViewItem>().Select(item => item.Text);
        }

        /// <summary>
        /// GlobalApp.Update 的要求：每個模組一個 App，帶編號與新的版本選項。
        /// </summary>
        internal static XElement VersionOptionRequest(IEnumerable<string> ids, string option)
        {
            // For ids "3" and "7" with option "Beta", this gives a Request with two App elements.
            // Each holds its ID and Config/Content/VersionOption set to Beta. An empty selection
            // never gets here, because the ready flag stops it.
            return new XElement("Request", ids.Select(id => new XElement("App",
                new XElement("ID", id),
                new XElement("Config", new XElement("Content", new XElement("VersionOption", option))))));
        }

        /// <summary>
        /// Runs one change of the server's list as a system administrator, then lists it again.
        /// </summary>
        private void ChangeApps(Action change, bool ready)
        {
            // When the button is not ready or no administrator session could be obtained, nothing
            // is sent and the list is not reloaded.
            if (!ready || !SignInAsSysAdmin())
                return;

            try
            {
                change();
            }
            catch (Exception ex)
            {
                // The error is logged and shown, and the list is then reloaded anyway, so it
                // reflects whatever the server holds after a partial change.
                RTOut.WriteError(ex);
                MessageBox.Show(ex.Message, Text);
            }

            RefreshApps();
        }

        /// <summary>
        /// Module.InsertApp/DeleteApp/UpdateAppVersionOption call the signed-in session's admin
        /// contract. When that user is no system administrator, UserCredentialForm asks for one:
        /// the account is checked on its own connection first, so a wrong or ordinary account never
        /// replaces the session, and then the client signs in with it.
        /// </summary>
        private bool SignInAsSysAdmin()
        {
            // A session that is already an administrator skips the dialog entirely.
            if (DSAServices.IsSysAdmin)
                return true;

            using (UserCredentialForm form = new UserCredentialForm())
            {
                // Setting e.Cancel rejects that confirmation. This happens for an account without
                // administrator rights and for any exception, such as a wrong password or a failed
                // connection.
                form.Confirm += delegate(object sender, CancelEventArgs e)
                {
                    try
                    {
                        if (!IsSysAdmin(form.Account, form.Password))
                        {
                            MessageBox.Show("此帳號不具有系統管理權限。", form.Text);
                            e.Cancel = true;
                            return;
                        }

                        // The session is replaced only after the separate check has returned true
                        // for this account.
                        DSAServices.Login(DSAServices.AccessPoint, form.Account, form.Password);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, form.Text);
                        e.Cancel = true;
                    }
                };

                form.ShowDialog(this);
                // The result comes from the session, not the dialog. If the dialog closes without
                // a successful login, the old session stays and this returns false.
                return DSAServices.IsSysAdmin;
            }
        }

        /// <summary>
        /// Opens its own Connection to the session's access point and calls DS.Base.GetMyInfo. It
        /// compares the IsSysAdmin element to "true" ignoring case, so a missing element gives
        /// false. A failure to connect throws to the Confirm handler, which shows it.
        /// </summary>
        private static bool IsSysAdmin(string account, string password)
        {
            Connection connection = new Connection();
            connection.Connect(DSAServices.AccessPoint, "SmartSchool", account, password);

            XElement info = XElement.Parse(connection.SendRequest("DS.Base.GetMyInfo", new Envelope()).Body.XmlString);
            return string.Equals((string)info.Element("IsSysAdmin"), "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
