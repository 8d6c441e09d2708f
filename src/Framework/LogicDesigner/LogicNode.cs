using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// Base of the logic blocks. A block reads the Status of the outputs linked to its
    /// InputConnectors and sets its OutputConnector in ProcessCycle, which returns false while it
    /// still waits for an Undefined input. The block paints its body, Title (or Symbol) and Text.
    /// </summary>
    public class LogicNode : BaseNode
    {
        private string title = string.Empty;
        private string comment = string.Empty;
        private Color fillColor = Color.White;
        private Color borderColor = Color.Black;
        private bool showStatus;

        /// <summary>
        /// Values read by input nodes during one cycle, by source name (see InputNode.Optimize).
        /// </summary>
        public static Dictionary<string, bool> StoredGetValues { get; } = new Dictionary<string, bool>();

        public LogicNode(MainForm mainForm)
        {
            MainForm = mainForm;
            InputConnectors = new InputConnector[0];
            Size = new Size(60, 100);
        }

        [Browsable(false)]
        public MainForm MainForm { get; private set; }

        [Browsable(false)]
        public LogicDesignersOverview LogicDesignersOverview
        {
            get { return MainForm?.LogicDesignersOverview; }
        }

        /// <summary>
        /// Shows the input of an input node while debugging; set by the debug window.
        /// </summary>
        [Browsable(false)]
        public DigitalIoControl DebugDigitalIoControl { get; set; }

        [Browsable(false)]
        public OutputConnector OutputConnector { get; set; }

        [Browsable(false)]
        public InputConnector[] InputConnectors { get; set; }

        [Category("Logic node"), Description("Title of the icon")]
        public string Title
        {
            get { return title; }
            set { title = value ?? string.Empty; Invalidate(); }
        }

        [Category("Logic node"), Description("Comment of the node")]
        public string Comment
        {
            get { return comment; }
            set { comment = value ?? string.Empty; Invalidate(); }
        }

        [Category("Logic node"), Description("Fill color of the icon")]
        public Color FillColor
        {
            get { return fillColor; }
            set { fillColor = value; Invalidate(); }
        }

        [Category("Logic node"), Description("Border color of the icon")]
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; Invalidate(); }
        }

        /// <summary>
        /// Shows the output status in the icon; the blocks repaint after each cycle while it is set.
        /// </summary>
        [Browsable(false)]
        public bool ShowStatus
        {
            get { return showStatus; }
            set { showStatus = value; Invalidate(); }
        }

        /// <summary>
        /// Image drawn in the icon instead of the title; null draws the title.
        /// </summary>
        protected virtual Image Symbol
        {
            get { return null; }
        }

        public virtual LogicNodeConfig ToConfig()
        {
            return new LogicNodeConfig { Text = Text, Comment = Comment, Location = Location };
        }

        public virtual void FromConfig(LogicNodeConfig config)
        {
            Text = config.Text;
            Comment = config.Comment;
            Location = config.Location;
        }

        /// <summary>
        /// False keeps the block out of the processing cycles.
        /// </summary>
        public virtual bool CanProcess()
        {
            return true;
        }

        /// <summary>
        /// Processes the node
        /// </summary>
        /// <returns>true if the node was already processed</returns>
        public virtual bool ProcessCycle()
        {
            return true;
        }

        /// <summary>
        /// Sets the stored state back to the initial state.
        /// </summary>
        public virtual void Reset()
        {
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The body leaves half a connector width free on each side, so the connectors sit on
            // its edges.
            Rectangle body = new Rectangle(5, 0, ClientSize.Width - 11, ClientSize.Height - 1);
            using (SolidBrush fillBrush = new SolidBrush(fillColor))
            using (Pen borderPen = new Pen(borderColor))
            {
                e.Graphics.FillRectangle(fillBrush, body);
                e.Graphics.DrawRectangle(borderPen, body);
            }
            StringFormat center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            Image symbol = Symbol;
            if (symbol != null)
            {
                e.Graphics.DrawString(title, Font, Brushes.Black, new RectangleF(0, 2, ClientSize.Width, Font.Height), center);
                e.Graphics.DrawImage(symbol, (ClientSize.Width - symbol.Width) / 2, (ClientSize.Height - symbol.Height) / 2);
            }
            else
            {
                e.Graphics.DrawString(title, Font, Brushes.Black, new RectangleF(0, 0, ClientSize.Width, ClientSize.Height), center);
            }
            if (!string.IsNullOrEmpty(Text))
            {
                e.Graphics.DrawString(Text, Font, Brushes.Black, new RectangleF(0, ClientSize.Height - Font.Height - 2, ClientSize.Width, Font.Height),
                    new StringFormat { Alignment = StringAlignment.Center });
            }
            if (showStatus && OutputConnector != null)
            {
                // Green for High, red for Low, grey while Undefined.
                Brush statusBrush = OutputConnector.Status == ConnectorStatus.High ? Brushes.LimeGreen
                    : OutputConnector.Status == ConnectorStatus.Low ? Brushes.Red : Brushes.Gray;
                e.Graphics.FillRectangle(statusBrush, body.Right - 9, body.Top + 2, 8, 8);
            }
        }
    }
}
