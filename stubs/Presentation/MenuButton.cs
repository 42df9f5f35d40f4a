// Stand-in for the FISCA.Presentation UI library: MenuButton, an item of MotherForm's start menu.
// Items are menu items of the main window's menu bar; asking for a name that is not there yet adds it.
using System;
using System.Windows.Forms;

namespace FISCA.Presentation
{
    public class MenuButton
    {
        private readonly ToolStripMenuItem _item;

        internal MenuButton(ToolStripMenuItem item)
        {
            _item = item;
        }

        /// <summary>The sub-item with this name, added at the end if it does not exist yet.</summary>
        public MenuButton this[string name]
        {
            get
            {
                foreach (ToolStripItem each in _item.DropDownItems)
                {
                    if (each.Text == name && each is ToolStripMenuItem)
                        return (MenuButton)each.Tag;
                }
                ToolStripMenuItem child = new ToolStripMenuItem(name);
                MenuButton button = new MenuButton(child);
                child.Tag = button;
                _item.DropDownItems.Add(child);
                return button;
            }
        }

        public bool Enable
        {
            get { return _item.Enabled; }
            set { _item.Enabled = value; }
        }

        public event EventHandler Click
        {
            add { _item.Click += value; }
            remove { _item.Click -= value; }
        }
    }
}
