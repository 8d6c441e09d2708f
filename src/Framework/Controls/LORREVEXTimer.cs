using System;
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Timer of the framework, placed on a user screen as a small labelled box. While enabled and
    /// shown it raises Tick every Interval ms, which sends its SetEvent to the virtual interface.
    /// DoubleValue and StringValue are the interval.
    /// </summary>
    public class LORREVEXTimer : Control, IMCDControlsVirtualInterfaceSupport
    {
        private readonly Timer timer = new Timer { Interval = 1000 };

        public LORREVEXTimer()
        {
            Size = new Size(60, 20);
            timer.Tick += (sender, e) => Tick?.Invoke(this, e);
        }

        public event EventHandler Tick;

        public int Interval
        {
            get { return timer.Interval; }
            set { timer.Interval = Math.Max(1, value); }
        }

        /// <summary>
        /// The control event that triggers the virtual interface.
        /// </summary>
        public string Event => "Tick";
        public string SetEvent { get; set; }
        public string SetValue { get; set; }
        public string SetString { get; set; }

        public double DoubleValue
        {
            get { return Interval; }
            set { Interval = (int)value; }
        }

        public string StringValue
        {
            get { return Interval.ToString(); }
            set
            {
                if (int.TryParse(value, out int interval))
                    Interval = interval;
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            timer.Enabled = Enabled;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            timer.Stop();
            base.OnHandleDestroyed(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            timer.Enabled = Enabled && IsHandleCreated;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Gray, ButtonBorderStyle.Dashed);
            TextRenderer.DrawText(e.Graphics, Name, Font, ClientRectangle, ForeColor);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
