using System.Windows.Forms;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Shows the program's interface help picture (Program.InterfaceHelp), scrollable.
    /// </summary>
    public class InterfaceHelp : DockForm
    {
        public InterfaceHelp(Logger.Logger logger, Program program)
        {
            Text = "Interface help";
            TabText = Text;
            AutoScroll = true;
            Controls.Add(new PictureBox { Image = program.InterfaceHelp, SizeMode = PictureBoxSizeMode.AutoSize });
        }
    }
}
