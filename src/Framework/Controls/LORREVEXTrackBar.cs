using System;
using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Track bar of the framework. DoubleValue is the value, StringValue the value as text.
    /// </summary>
    public class LORREVEXTrackBar : TrackBar, IMCDControlsTestModeSupport, IMCDControlsUserLevelSupport, IMCDControlsVirtualInterfaceSupport, IMCDControlsPersistValueSupport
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
            get { return Value; }
            set { Value = (int)Math.Max(Minimum, Math.Min(Maximum, value)); }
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
