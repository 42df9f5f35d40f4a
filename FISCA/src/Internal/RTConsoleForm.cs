using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace FISCA.Internal
{
    /// <summary>
    /// 診斷視窗：顯示 RTOutWriter 已寫入的文字，並接著顯示每一行新的輸出。
    /// Runs on a thread of its own (SystemForm.PopupConsole; under Mono on the UI thread). Lines
    /// arrive on any thread through Writer_WriteLineOut; they are queued and a timer on the form's
    /// thread shows them.
    /// </summary>
    internal class RTConsoleForm : Form
    {
        private readonly ConcurrentQueue<string> Pending = new ConcurrentQueue<string>();
        private readonly TextBox txtOutput;
        private readonly Timer timer;

        public RTConsoleForm(RTOutWriter writer)
        {
            Text = "診斷視窗";
            ClientSize = new Size(800, 480);

            txtOutput = new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ReadOnly = true,
                WordWrap = false,
                ScrollBars = ScrollBars.Both,
                BackColor = Color.Black,
                ForeColor = Color.Gainsboro,
                Font = new Font(FontFamily.GenericMonospace, 9F),
                Text = writer.WrittenText.Replace("\r\n", "\n").Replace("\n", Environment.NewLine),
            };
            Controls.Add(txtOutput);

            timer = new Timer { Interval = 200 };
            timer.Tick += delegate { ShowPending(); };
            timer.Start();

            // Starts at the last line, nothing selected.
            Shown += delegate
            {
                txtOutput.Select(txtOutput.TextLength, 0);
                txtOutput.ScrollToCaret();
            };
            FormClosed += delegate { timer.Stop(); };
        }

        /// <summary>
        /// 接收 RTOutWriter 的每一行輸出，可由任何執行緒呼叫。
        /// </summary>
        public void Writer_WriteLineOut(object sender, WriteLineOutEventArgs e)
        {
            Pending.Enqueue(e.Line);
        }

        private void ShowPending()
        {
            if (Pending.IsEmpty)
                return;

            StringBuilder lines = new StringBuilder();
            string line;
            while (Pending.TryDequeue(out line))
                lines.Append(line).Append(Environment.NewLine);

            txtOutput.AppendText(lines.ToString());
        }
    }
}
