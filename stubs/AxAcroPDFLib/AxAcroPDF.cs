// Plain stand-in for the Acrobat PDF viewer ActiveX control (AxAcroPDFLib.AxAcroPDF), which can't run here: a control of
// that name for the designer's toolbox that only shows what it stands for.
using System.Drawing;
using System.Windows.Forms;

namespace AxAcroPDFLib
{
    public class AxAcroPDF : Control
    {
        public AxAcroPDF()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            Size = new Size(200, 150);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Gray, ButtonBorderStyle.Solid);
            TextRenderer.DrawText(e.Graphics, "PDF viewer (not available)", Font, ClientRectangle, ForeColor);
        }
    }
}
