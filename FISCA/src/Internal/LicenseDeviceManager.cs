/*
 * Lets a user view and change which computers are licensed on the current access point. Each
 * button runs its server call through Call, which turns any exception into a status-line message
 * and a message box and reports whether the call succeeded. Add and remove reload the list only on
 * success. ListDevices, AddDevice and RemoveDevice are static wrappers that wrap their data in a
 * Request element and pass it to Send.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Xml.Linq;
using FISCA.Authentication;
using FISCA.DSAClient;
using FISCA.Presentation.Controls;

namespace FISCA.Internal
{
    /// <summary>
    /// 電腦授權管理：列出此存取點授權的電腦，授權本機或取消一部電腦的授權。The list and the
    /// changes are the server's licence service, called on the admin contract; whatever it refuses
    /// is shown as the server's message.
    /// </summary>
    internal class LicenseDeviceManager : BaseForm
    {
        /// <summary>
        /// These are the service names given to Send. Only the list service's answer is read, and
        /// the other two answers are ignored.
        /// </summary>
        internal const string ListService = "DS.License.GetDevices";
        internal const string AddService = "DS.License.AddDevice";
        internal const string RemoveService = "DS.License.RemoveDevice";

        private readonly ListView lvDevices;
        private readonly Label lblStatus;

        public LicenseDeviceManager()
        {
            Text = "電腦授權管理";
            ClientSize = new Size(640, 360);
            StartPosition = FormStartPosition.CenterParent;

            // With single selection, the remove handler only ever needs SelectedItems[0].
            // HideSelection false keeps the chosen row highlighted while a button has focus.
            lvDevices = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false,
            };
            lvDevices.Columns.Add("電腦名稱", 160);
            lvDevices.Columns.Add("裝置代碼", 200);
            lvDevices.Columns.Add("授權時間", 160);

            lblStatus = new Label { Dock = DockStyle.Top, Height = 40, Text = "存取點：" + DSAServices.AccessPoint };

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            Button btnRemove = new Button { Text = "取消授權", AutoSize = true };
            Button btnAdd = new Button { Text = "授權本機", AutoSize = true };
            Button btnRefresh = new Button { Text = "重新整理", AutoSize = true };
            buttons.Controls.AddRange(new Control[] { btnRemove, btnAdd, btnRefresh });

            btnRefresh.Click += delegate { RefreshList(); };
            btnAdd.Click += delegate
            {
                // The device added is this computer, by its name and GetDeviceCode's value.
                if (Call(() => AddDevice(Environment.MachineName, GetDeviceCode())))
                    RefreshList();
            };
            btnRemove.Click += delegate
            {
                if (lvDevices.SelectedItems.Count == 0)
                    return;
                // The code is read from the second column, which RefreshList fills from each
                // Device's Code element.
                if (Call(() => RemoveDevice(lvDevices.SelectedItems[0].SubItems[1].Text)))
                    RefreshList();
            };

            Controls.Add(lvDevices);
            Controls.Add(lblStatus);
            Controls.Add(buttons);

            Shown += delegate { RefreshList(); };
        }

        private void RefreshList()
        {
            // Rows are cleared before the call, so a refused list leaves the view empty instead of
            // showing stale devices.
            lvDevices.Items.Clear();
            Call(() =>
            {
                foreach (XElement device in ListDevices())
                    lvDevices.Items.Add(new ListViewItem(new[] { (string)device.Element("Name"), (string)device.Element("Code"), (string)device.Element("Time") }));
            });
        }

        /// <summary>
        /// Runs one call of the licence service; a refusal goes to the status line and a message box.
        /// </summary>
        private bool Call(Action action)
        {
            try
            {
                action();
                lblStatus.Text = "存取點：" + DSAServices.AccessPoint;
                return true;
            }
            catch (Exception ex)
            {
                // Every exception is caught here, not only server refusals, so a network failure
                // also ends up in the status line and the message box.
                RTOut.WriteError(ex);
                lblStatus.Text = "授權服務拒絕：" + ex.Message;
                MessageBox.Show(ex.Message, Text);
                return false;
            }
        }

        /// <summary>
        /// 此存取點授權的電腦，每部為 &lt;Device&gt;&lt;Name/&gt;&lt;Code/&gt;&lt;Time/&gt;&lt;/Device&gt;。
        /// </summary>
        internal static IEnumerable<XElement> ListDevices()
        {
            // A response without a body becomes an empty Response element in Send, so it yields no
            // devices instead of failing.
            return Send(ListService, new XElement("Request")).Elements("Device").ToList();
        }

        internal static void AddDevice(string name, string code)
        {
            Send(AddService, new XElement("Request", new XElement("Device", new XElement("Name", name), new XElement("Code", code))));
        }

        internal static void RemoveDevice(string code)
        {
            Send(RemoveService, new XElement("Request", new XElement("Device", new XElement("Code", code))));
        }

        private static XElement Send(string service, XElement request)
        {
            // Every request goes over the admin connection, with the request XML carried as a
            // string in the envelope body.
            Envelope response = DSAServices.AdminConnection.Connection.SendRequest(service, new Envelope(new XmlStringHolder(request.ToString())));
            return response.Body == null ? new XElement("Response") : XElement.Parse(response.Body.XmlString);
        }

        /// <summary>
        /// 本機的裝置代碼：第一張運作中網路卡的實體位址 (沒有時為電腦名稱)。
        /// </summary>
        internal static string GetDeviceCode()
        {
            // This takes the first interface, in GetAllNetworkInterfaces order, that is up, is not
            // loopback and has a non-empty hardware address. PhysicalAddress.ToString gives twelve
            // hex digits with no separators for a six-byte address.
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(each =>
                each.OperationalStatus == OperationalStatus.Up &&
                each.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                each.GetPhysicalAddress().GetAddressBytes().Length > 0);

            return nic == null ? Environment.MachineName : nic.GetPhysicalAddress().ToString();
        }
    }
}
