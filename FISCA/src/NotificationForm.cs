/*
 * Lists the notifications NotifyService has recorded in a read-only grid and, when a row is
 * double-clicked, runs that row's response action with the row's item.
 */
using System;
using System.Windows.Forms;

namespace FISCA
{
    internal partial class NotificationForm : FISCA.Presentation.Controls.BaseForm
    {
        public NotificationForm()
        {
            this.InitializeComponent();
        }

        private void NotificationForm_Load(object sender, EventArgs e)
        {
            // Only the designer columns appear, filled through their DataPropertyName from Title,
            // Description and Timestamp.
            this.dgvNotifyList.AutoGenerateColumns = false;
            // NotifyList stays null until the first Notify, so opening the form before then throws
            // here and leaves the grid empty.
            try
            {
                BindingSource source = new BindingSource();
                foreach (NotifyItem item in NotifyService.NotifyList)
                {
                    source.Add(item);
                }
                this.dgvNotifyList.DataSource = source;
            }
            catch
            {
            }
        }

        private void dgvNotifyList_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            NotifyItem item = this.dgvNotifyList.CurrentRow.DataBoundItem as NotifyItem;
            if ((item != null) && (item.ResponseAction != null))
            {
                item.ResponseAction(item);
            }
        }
    }
}
