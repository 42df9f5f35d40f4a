// Stand-in for the DevComponents.DotNetBar UI library: TextBoxX, a text box with a styled border
// and a watermark. A plain Windows Forms TextBox; the watermark is a grey label inside it, shown
// while the box is empty and has no focus.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar.Controls
{
    public class TextBoxX : TextBox
    {
        private readonly Label _watermark;

        public TextBoxX()
        {
            _watermark = new Label
            {
                AutoSize = true,
                ForeColor = SystemColors.GrayText,
                BackColor = Color.Transparent,
                Location = new Point(1, 1),
                Visible = false
            };
            _watermark.Click += delegate { Focus(); };
            Controls.Add(_watermark);
        }

        public ElementStyle Border { get; } = new ElementStyle();

        /// <summary>Text shown in grey while the box is empty and not focused.</summary>
        public string WatermarkText
        {
            get { return _watermark.Text; }
            set
            {
                _watermark.Text = value;
                UpdateWatermark();
            }
        }

        private void UpdateWatermark()
        {
            _watermark.Visible = !string.IsNullOrEmpty(_watermark.Text) && TextLength == 0 && !Focused;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            UpdateWatermark();
            base.OnTextChanged(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            UpdateWatermark();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            UpdateWatermark();
        }
    }
}
