// Stand-in for the FISCA.Permission library: UI.FeatureCodeViewer, a window listing the permission
// codes of RoleAclSource with their titles and whether UserAcl.Current may execute each.
using System.IO;
using System.Windows.Forms;
using FISCA.Presentation.Controls;

namespace FISCA.Permission.UI
{
    public class FeatureCodeViewer : BaseForm
    {
        public FeatureCodeViewer()
        {
            Text = "權限代碼診斷器";
            Size = new System.Drawing.Size(760, 420);
            ListView list = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true
            };
            list.Columns.Add("類別", 100);
            list.Columns.Add("代碼", 220);
            list.Columns.Add("名稱", 180);
            list.Columns.Add("模組", 140);
            list.Columns.Add("可執行", 70);
            foreach (RibbonFeature each in RoleAclSource.Instance)
            {
                string module = each.ModuleFolder == "" ? "" : Path.GetFileName(each.ModuleFolder.TrimEnd(Path.DirectorySeparatorChar));
                bool executable = UserAcl.Current[each.Code].Executable;
                list.Items.Add(new ListViewItem(new[] { each.Category, each.Code, each.Title, module, executable ? "是" : "否" }));
            }
            Controls.Add(list);
        }
    }
}
