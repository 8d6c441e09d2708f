// Plain stand-in for the panel that shows a LabView front panel, which can't run here: a control of
// that name for the designer's toolbox that only shows what it stands for.
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.LabView
{
    public class VIPanel : Control
    {
        public VIPanel()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            Size = new Size(200, 150);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Gray, ButtonBorderStyle.Solid);
            TextRenderer.DrawText(e.Graphics, "LabView front panel (not available)", Font, ClientRectangle, ForeColor);
        }
    }
}
