/*
 * Draws a small connection point on a logic node and stores its state. That state is the owning
 * node, the Status seen from outside, the InternalStatus inside any inversion, and the invert
 * flag. Changing DesignModeEnabled or Invert repaints the connector.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
    public class Connector : BaseNode
    {
        public LogicNode ParentLogicNode { get; set; }

        public Color BorderColor { get; set; }

        public double LineFactor { get; set; }

        /// <summary>
        /// Status starts Undefined, and the nodes treat an Undefined upstream Status as not ready.
        /// </summary>
        public ConnectorStatus Status { get; set; }
        public ConnectorStatus InternalStatus { get; set; }

        private bool designModeEnabled;
        public bool DesignModeEnabled
        {
            get { return designModeEnabled; }

            set
            {
                designModeEnabled = value;
                this.Invalidate();
            }
        }

        private bool invert;
        public bool Invert
        {
            get { return invert; }
            set
            {
                invert = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Sets the invert field directly, so no repaint is requested during construction.
        /// </summary>
        public Connector()
            : base()
        {
            this.Status = ConnectorStatus.Undefined;
            this.invert = false;
            this.LineFactor = 0.5;
            this.Size = new Size(10, 10);
            this.BorderColor = Color.LightGray;


            this.designModeEnabled = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

            // In design mode a white square with a 2-pixel border is drawn. The 1-pixel inset
            // keeps the pen inside the client area.
            if (this.designModeEnabled)
            {
                e.Graphics.FillRectangle(Brushes.White,
                    0, 0, this.ClientSize.Width, this.ClientSize.Height);

                using (Pen borderPen = new Pen(this.BorderColor, 2f))
                {

                    e.Graphics.DrawRectangle(borderPen,
                        1, 1, this.ClientSize.Width - 2, this.ClientSize.Height - 2);
                }
            }

            // The inversion bubble is painted after the square, so it covers the square when both
            // apply.
            if (this.invert)
            {
                e.Graphics.FillEllipse(Brushes.White,
                    0, 0, this.ClientSize.Width, this.ClientSize.Height);

                using (Pen borderPen = new Pen(Color.Black, 2f))
                {

                    e.Graphics.DrawEllipse(borderPen,
                        1, 1, this.ClientSize.Width - 2, this.ClientSize.Height - 2);
                }
            }
        }
    }
}
