using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Options
{
    /// <summary>
    /// The general LIN page: the number of LIN lines. The line pages below it follow the new
    /// number after Apply.
    /// </summary>
    public class LINOptionsControlBase : OptionsControl
    {
        public LINOptionsControlBase()
        {
            Name = "LINOptionsControlBase";
            Title = "LIN";
            Size = new Size(466, 100);
            Controls.Add(new Label { Text = "Number of LIN lines", AutoSize = true, Location = new Point(3, 8) });
            // LinesOptions has accessors LineOptions0 to LineOptions59, so 60 lines at most.
            Controls.Add(new NumericUpDown { Minimum = 1, Maximum = 60, Location = new Point(120, 6), Size = new Size(63, 20), Tag = "Value:LinesOptions.Count" });
            Controls.Add(new Label { Text = "Press Apply to update the line pages.", AutoSize = true, Location = new Point(3, 36) });
        }
    }
}
