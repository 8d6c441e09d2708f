using System;
using System.Drawing;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// A straight line of a polygon display, from Start to End in axis values.
    /// </summary>
    [Serializable]
    public class DisplayLine
    {
        public DisplayLine()
        {
            this.LineColor = Color.White;
            this.LineWidth = 1f;
        }

        public PointF Start { get; set; }

        public PointF End { get; set; }

        public SerializableColor LineColor { get; set; }

        public float LineWidth { get; set; }
    }
}
