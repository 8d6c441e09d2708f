using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Shows the state of one digital input and output as two lamps (green = high); a click
    /// toggles the output, e.g. to simulate an input.
    /// </summary>
    public class DigitalIoControl : UserControl
    {
        private bool inputState;
        private bool outputState;

        public DigitalIoControl()
        {
            DoubleBuffered = true;
            Size = new Size(60, 24);
        }

        public bool InputState
        {
            get { return inputState; }
            set { inputState = value; Invalidate(); }
        }

        public bool OutputState
        {
            get { return outputState; }
            set { outputState = value; Invalidate(); }
        }

        protected override void OnClick(System.EventArgs e)
        {
            base.OnClick(e);
            OutputState = !OutputState;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int size = ClientSize.Height - 4;
            e.Graphics.FillEllipse(inputState ? Brushes.LimeGreen : Brushes.DarkGray, 2, 2, size, size);
            e.Graphics.FillEllipse(outputState ? Brushes.LimeGreen : Brushes.DarkGray, ClientSize.Width - size - 2, 2, size, size);
        }
    }
}
