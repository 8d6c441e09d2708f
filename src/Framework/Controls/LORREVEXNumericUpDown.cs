using System;
using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Numeric up-down of the framework. DoubleValue is the value, StringValue the value as text.
    /// </summary>
    public class LORREVEXNumericUpDown : NumericUpDown, IMCDControlsTestModeSupport, IMCDControlsUserLevelSupport, IMCDControlsVirtualInterfaceSupport, IMCDControlsPersistValueSupport
    {
        public TestMode TestMode { get; set; }
        public TestMode AllowedTestMode { get; set; }
        public UserLevel UserLevel { get; set; }
        public UserLevel AllowedUserLevel { get; set; }

        public bool Persistent { get; set; }
        public string PersistentProperty => "Value";

        /// <summary>
        /// The control event that triggers the virtual interface.
        /// </summary>
        public string Event => "ValueChanged";
        public string SetEvent { get; set; }
        public string SetValue { get; set; }
        public string SetString { get; set; }

        /// <summary>
        /// A value outside Minimum .. Maximum is clamped.
        /// </summary>
        public double DoubleValue
        {
            get { return (double)Value; }
            set { Value = Math.Max(Minimum, Math.Min(Maximum, (decimal)value)); }
        }

        /// <summary>
        /// A string that is no number is ignored.
        /// </summary>
        public string StringValue
        {
            get { return Value.ToString(); }
            set
            {
                if (double.TryParse(value, out double number))
                    DoubleValue = number;
            }
        }
    }
}
