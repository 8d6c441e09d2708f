using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// A small window that shows the progress of a long task; the task sets InfoLabel and
    /// ProgressBar (0-100) and calls Application.DoEvents to repaint it.
    /// </summary>
    public class WaitDialog : Form
    {
        public WaitDialog()
        {
            Text = "Please wait";
            ClientSize = new Size(360, 70);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            InfoLabel = new Label { Location = new Point(12, 10), Size = new Size(336, 20) };
            ProgressBar = new ProgressBar { Location = new Point(12, 36), Size = new Size(336, 22) };
            Controls.Add(InfoLabel);
            Controls.Add(ProgressBar);
        }

        public Label InfoLabel { get; private set; }

        public ProgressBar ProgressBar { get; private set; }
    }
}
