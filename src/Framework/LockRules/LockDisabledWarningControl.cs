/*
 * Shows a light yellow bar with the system warning icon on the left and a dark red message filling
 * the rest. WarningText reads and writes that message.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.LockRules
{
    /// <summary>
    /// A warning bar shown while the lock rules are disabled.
    /// </summary>
    public class LockDisabledWarningControl : UserControl
    {
        private readonly Label warningLabel;

        public LockDisabledWarningControl()
        {
            BackColor = Color.LightYellow;
            warningLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.DarkRed };
            PictureBox warningPictureBox = new PictureBox { Dock = DockStyle.Left, Width = 37, SizeMode = PictureBoxSizeMode.CenterImage, Image = SystemIcons.Warning.ToBitmap() };
            Controls.Add(warningLabel);
            // The icon is added after the label because docking lays out the last added control
            // first. The Left icon takes its 37 pixels and the Fill label gets the remainder.
            Controls.Add(warningPictureBox);
        }

        public string WarningText
        {
            get { return warningLabel.Text; }
            set { warningLabel.Text = value; }
        }
    }
}
