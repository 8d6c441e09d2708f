using System;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// A lamp showing what the log reports: green while the program runs without trouble, yellow
    /// after a warning, red after an error, with the message beside it. A double click
    /// acknowledges the message and turns the lamp green again.
    /// </summary>
    public class StatusLight : Card
    {
        private readonly Label label = new Label { Dock = DockStyle.Bottom, Height = 40, TextAlign = ContentAlignment.MiddleCenter };
        private Color color = Color.LimeGreen;

        public StatusLight(Logger.Logger logger, Trace trace, StatusLightOptions statusLightOptions)
            : base(logger, trace, "Status light", statusLightOptions)
        {
            DoubleBuffered = true;
            Controls.Add(label);
            Reset();
            DoubleClick += (sender, e) => Reset();
            label.DoubleClick += (sender, e) => Reset();
            logger.LogEvent += OnLogEvent;
        }

        private void Reset()
        {
            color = Color.LimeGreen;
            ShowState("Running");
        }

        private void ShowState(string text)
        {
            label.Text = text;
            Invalidate();
        }

        /// <summary>
        /// An error outranks a warning until the lamp is acknowledged. The state is taken at once;
        /// the window shows it on its own thread.
        /// </summary>
        private void OnLogEvent(object sender, LogEventArgs e)
        {
            if (e.LogLevel == LogLevel.Error)
            {
                color = Color.Red;
            }
            else if ((e.LogLevel == LogLevel.Warning || e.LogLevel == LogLevel.CriticalWarning) && color != Color.Red)
            {
                color = Color.Yellow;
            }
            else
            {
                return;
            }
            string text = e.LogLevel + ": " + e.Message;
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(() => ShowState(text)));
            }
            else
            {
                ShowState(text);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int size = Math.Max(0, Math.Min(ClientSize.Width, ClientSize.Height - label.Height) - 10);
            using (var brush = new SolidBrush(color))
            {
                e.Graphics.FillEllipse(brush, (ClientSize.Width - size) / 2, 5, size, size);
            }
            e.Graphics.DrawEllipse(Pens.Black, (ClientSize.Width - size) / 2, 5, size, size);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Logger != null)
            {
                Logger.LogEvent -= OnLogEvent;
            }
            base.Dispose(disposing);
        }
    }
}
