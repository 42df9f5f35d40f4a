// Stand-in for the DevComponents.DotNetBar UI library: DataGridViewX, a styled DataGridView.
// A plain Windows Forms DataGridView that can highlight the headers of columns holding selected cells.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar.Controls
{
    public class DataGridViewX : DataGridView
    {
        /// <summary>Whether the headers of columns that hold selected cells are drawn highlighted.</summary>
        public bool HighlightSelectedColumnHeaders { get; set; } = true;

        protected override void OnSelectionChanged(System.EventArgs e)
        {
            base.OnSelectionChanged(e);
            if (HighlightSelectedColumnHeaders && ColumnHeadersVisible)
                Invalidate(new Rectangle(0, 0, Width, ColumnHeadersHeight));
        }

        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            if (e.Handled || !HighlightSelectedColumnHeaders || e.RowIndex != -1 || e.ColumnIndex < 0)
                return;
            foreach (DataGridViewCell cell in SelectedCells)
            {
                if (cell.ColumnIndex != e.ColumnIndex)
                    continue;
                e.PaintBackground(e.CellBounds, false);
                using (Brush brush = new SolidBrush(Color.FromArgb(80, SystemColors.Highlight)))
                    e.Graphics.FillRectangle(brush, e.CellBounds);
                e.PaintContent(e.CellBounds);
                e.Handled = true;
                return;
            }
        }
    }
}
