// Plain stand-in for the report viewer control of the reporting engine, which can't run here: a control of
// that name for the designer's toolbox that only shows what it stands for.
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    public class FastReportView : Control
    {
        public FastReportView()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            Size = new Size(200, 150);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Gray, ButtonBorderStyle.Solid);
            TextRenderer.DrawText(e.Graphics, "Report view (not available)", Font, ClientRectangle, ForeColor);
        }
    }
}
