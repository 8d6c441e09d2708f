/*
 * Keeps exactly DutCount DutDisplay children in the panel and tiles them in a grid, filling each
 * row left to right before the next. Changing DutCount or Columns requests a layout, and OnLayout
 * gives every child an equal cell of the client area by its index.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// DutCount device displays in a grid of Columns columns.
    /// </summary>
    public class DutDisplayPanel : Panel
    {
        private int dutCount;
        private int columns = 2;

        public DutDisplayPanel()
        {
            Size = new Size(480, 320);
            DutCount = 4;
        }

        public int DutCount
        {
            get { return dutCount; }
            set
            {
                // Negative counts become 0; disposing a child takes it out of Controls, so the
                // loop trims from the end.
                dutCount = Math.Max(0, value);
                while (Controls.Count > dutCount) Controls[Controls.Count - 1].Dispose();
                while (Controls.Count < dutCount) Controls.Add(new DutDisplay());
                PerformLayout();
            }
        }

        public int Columns
        {
            get { return columns; }
            set
            {
                columns = Math.Max(1, value);
                PerformLayout();
            }
        }

        /// <summary>
        /// The displays row by row.
        /// </summary>
        [Browsable(false)]
        public DutDisplay[] DutDisplays
        {
            get { return Controls.OfType<DutDisplay>().ToArray(); }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            // Rounds up and is at least 1: 5 displays in 2 columns give (5 + 1) / 2 = 3 rows.
            int rows = Math.Max(1, (dutCount + columns - 1) / columns);
            for (int i = 0; i < Controls.Count; i++)
            {
                // Index 3 with 2 columns and 2 rows in 480x320: x = 240, y = 160, size 240x160.
                Controls[i].Bounds = new System.Drawing.Rectangle(i % columns * ClientSize.Width / columns, i / columns * ClientSize.Height / rows, ClientSize.Width / columns, ClientSize.Height / rows);
            }
        }
    }
}
