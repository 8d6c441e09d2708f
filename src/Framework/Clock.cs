using System;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework
{
    /// <summary>
    /// A dock window showing the date and time. The toolbox of the user screens lists it too, so
    /// it can also be placed on a user screen (TopLevel = false).
    /// </summary>
    public class Clock : DockForm
    {
        private readonly Label label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 20) };
        private readonly Timer timer = new Timer { Interval = 500 };

        /// <summary>
        /// For the user screen designer, which creates its controls without arguments.
        /// </summary>
        public Clock() : this(null)
        {
        }

        public Clock(MainForm mainForm)
        {
            Text = "Clock";
            TabText = Text;
            Controls.Add(label);
            timer.Tick += (sender, e) => ShowTime();
            ShowTime();
            timer.Start();
        }

        private void ShowTime()
        {
            label.Text = DateTime.Now.ToString("d") + Environment.NewLine + DateTime.Now.ToString("T");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
