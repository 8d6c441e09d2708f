using System.Collections.Generic;
using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// The markers of a LORREVEXShortCircuitPanel; adding a marker repaints the panel.
    /// </summary>
    public class ShortCircuitMarkerList : List<ShortCircuitMarker>
    {
        private Control parent;

        public void SetParent(Control control)
        {
            parent = control;
        }

        public new void Add(ShortCircuitMarker marker)
        {
            base.Add(marker);
            parent?.Invalidate();
        }
    }
}
