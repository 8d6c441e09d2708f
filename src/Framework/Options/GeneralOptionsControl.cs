/*
 * Lays out the General options page as six rows. Each row is an optional label at the left plus
 * one input control starting at x 120 and stretched to the page width. Each control's Tag holds a
 * control property and a settings path separated by a colon, such as
 * "Text:GeneralOptions.ApplicationTitle".
 */
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// The General page every options dialog starts with: application title, remoting and setup
    /// encryption.
    /// </summary>
    public class GeneralOptionsControl : OptionsControl
    {
        public GeneralOptionsControl()
        {
            Name = "GeneralOptionsControl";
            Title = "General";
            Size = new Size(466, 250);
            AddRow(0, "Application title", new TextBox { Tag = "Text:GeneralOptions.ApplicationTitle" });
            AddRow(1, string.Empty, new CheckBox { Text = "Remoting", Tag = "Checked:GeneralOptions.Remoting" });
            AddRow(2, "Remoting channel", new TextBox { Tag = "Text:GeneralOptions.RemotingChannel" });
            AddRow(3, string.Empty, new CheckBox { Text = "Encrypt setup, password for the local mode", Tag = "Checked:GeneralOptions.EncryptSetup" });
            AddRow(4, "Password", new TextBox { UseSystemPasswordChar = true, Tag = "Text:GeneralOptions.Password" });
            AddRow(5, "Repeat password", new TextBox { UseSystemPasswordChar = true, Tag = "Text:GeneralOptions.RepeatedPassword" });
        }

        private void AddRow(int row, string label, Control control)
        {
            // Rows are 26 pixels apart below a 6 pixel margin; row 5 starts at 6 + 5 * 26 = 136.
            int top = 6 + row * 26;
            if (label != string.Empty)
            {
                // The label sits 3 pixels lower than the control so its text lines up with the
                // control's text.
                Controls.Add(new Label { Text = label, AutoSize = true, Location = new Point(3, top + 3) });
            }
            control.Location = new Point(120, top);
            // At the 466 pixel design width this gives 340 pixels, leaving 6 free at the right.
            // The right anchor keeps that margin when the page is resized.
            control.Width = Width - 126;
            control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(control);
        }
    }
}
