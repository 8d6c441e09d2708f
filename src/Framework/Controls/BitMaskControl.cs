/*
 * Holds an unsigned value of 1 to 32 bits. Bits, DoubleValue, StringValue and mouse clicks all
 * write through the Value setter. That setter masks the value to the bit count and ignores a value
 * that does not change. Otherwise it repaints and raises ValueChanged, the event named for the
 * virtual interface.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Shows the bits of Value as a row of boxes, the highest bit left; a click on a box toggles
    /// its bit. DoubleValue is Value, StringValue its binary digits.
    /// </summary>
    public class BitMaskControl : Control, IMCDControlsTestModeSupport, IMCDControlsUserLevelSupport, IMCDControlsVirtualInterfaceSupport, IMCDControlsPersistValueSupport
    {
        private int bits = 8;
        private uint value;

        public BitMaskControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            Size = new Size(160, 24);
        }

        public event EventHandler ValueChanged;

        public TestMode TestMode { get; set; }
        public TestMode AllowedTestMode { get; set; }
        public UserLevel UserLevel { get; set; }
        public UserLevel AllowedUserLevel { get; set; }

        public bool Persistent { get; set; }
        public string PersistentProperty => "Value";

        /// <summary>
        /// Number of bits shown, 1 .. 32.
        /// </summary>
        public int Bits
        {
            get { return bits; }
            set
            {
                bits = Math.Max(1, Math.Min(32, value));
                // Reassigning the current value applies the mask for the new width again: 0xFF
                // with Bits set to 4 becomes 0x0F and raises ValueChanged, while widening never
                // changes the value.
                Value = this.value;
                Invalidate();
            }
        }

        /// <summary>
        /// Bits above Bits are cleared.
        /// </summary>
        public uint Value
        {
            get { return value; }
            set
            {
                // A width of 32 needs its own case because C# takes a uint shift count modulo 32,
                // so 1u << 32 is 1 and the mask would be 0. For 8 bits the mask is (1 << 8) - 1 =
                // 0xFF.
                value &= bits == 32 ? uint.MaxValue : (1u << bits) - 1;
                // Returning here keeps a repeated value from repainting or raising ValueChanged.
                if (value == this.value) return;
                this.value = value;
                Invalidate();
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The control event that triggers the virtual interface.
        /// </summary>
        public string Event => "ValueChanged";
        public string SetEvent { get; set; }
        public string SetValue { get; set; }
        public string SetString { get; set; }

        public double DoubleValue
        {
            get { return value; }
            // The value is clamped to the uint range before the cast, and the fraction is cut off,
            // so 3.7 becomes 3.
            set { Value = (uint)Math.Max(0, Math.Min(uint.MaxValue, value)); }
        }

        /// <summary>
        /// A string that is no binary number is ignored.
        /// </summary>
        public string StringValue
        {
            // Padded to Bits digits, so 5 with 8 bits reads "00000101".
            get { return Convert.ToString(value, 2).PadLeft(bits, '0'); }
            set
            {
                try
                {
                    // Parsed as base 2 and then masked by the setter, so "1010" gives 10 and
                    // digits above Bits are dropped.
                    Value = Convert.ToUInt32(value, 2);
                }
                catch (Exception)
                {
                }
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Maps the click to a box counted from the left, and the Min keeps a click on the last
            // pixel in range. Example: 160 px wide, 8 bits and X 25 give 25 * 8 / 160 = 1, so bit
            // 6 (0x40) toggles.
            int index = Math.Min(bits - 1, e.X * bits / Math.Max(1, ClientSize.Width));
            Value ^= 1u << (bits - 1 - index);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // One pixel is left over so that the right edge of the last box stays inside the
            // client area.
            float width = (ClientSize.Width - 1f) / bits;
            var stringFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            for (int i = 0; i < bits; i++)
            {
                // Box i shows bit bits - 1 - i, the same order the click uses.
                bool set = (value & (1u << (bits - 1 - i))) != 0;
                var box = new RectangleF(i * width, 0, width, ClientSize.Height - 1);
                e.Graphics.FillRectangle(set ? Brushes.LimeGreen : Brushes.WhiteSmoke, box);
                e.Graphics.DrawRectangle(Pens.DimGray, box.X, box.Y, box.Width, box.Height);
                e.Graphics.DrawString(set ? "1" : "0", Font, Brushes.Black, box, stringFormat);
            }
        }
    }
}
