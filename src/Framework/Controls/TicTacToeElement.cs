using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// One field of a tic-tac-toe board: Text "X" is drawn as a red cross, "O" as a blue circle.
    /// </summary>
    public class TicTacToeElement : Control
    {
        public TicTacToeElement()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            Size = new Size(40, 40);
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(Pens.DimGray, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            var mark = new System.Drawing.Rectangle(ClientSize.Width / 5, ClientSize.Height / 5, ClientSize.Width * 3 / 5, ClientSize.Height * 3 / 5);
            using (var pen = new Pen(Text == "X" ? Color.Red : Color.Blue, 3))
            {
                if (Text == "X")
                {
                    e.Graphics.DrawLine(pen, mark.Left, mark.Top, mark.Right, mark.Bottom);
                    e.Graphics.DrawLine(pen, mark.Left, mark.Bottom, mark.Right, mark.Top);
                }
                else if (Text == "O")
                {
                    e.Graphics.DrawEllipse(pen, mark);
                }
            }
        }
    }
}
