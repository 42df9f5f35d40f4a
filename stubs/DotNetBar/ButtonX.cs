// Stand-in for the DevComponents.DotNetBar UI library: ButtonX, a styled button.
// A plain Windows Forms Button that keeps its colour scheme and style and draws its own text.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public class ButtonX : Button
    {
        private string _text = string.Empty;
        private bool _paintingBase;

        public eButtonColor ColorTable { get; set; } = eButtonColor.BlueWithBackground;

        public eDotNetBarStyle Style { get; set; } = eDotNetBarStyle.Office2007;

        /// <summary>
        /// Kept here and drawn by ButtonX itself: Mono's Button leaves out the text of a button
        /// lower than its font needs, as the designer-sized dialogs' buttons are.
        /// </summary>
        public override string Text
        {
            get { return _paintingBase ? string.Empty : _text; }
            set { _text = value ?? string.Empty; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            _paintingBase = true;
            try
            {
                base.OnPaint(e);
            }
            finally
            {
                _paintingBase = false;
            }
            TextRenderer.DrawText(e.Graphics, _text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }
    }
}
