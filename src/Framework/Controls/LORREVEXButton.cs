using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Button of the framework. The virtual interface settings name what a click sends; DoubleValue
    /// and StringValue are the values it sends.
    /// </summary>
    public class LORREVEXButton : Button, IMCDControlsTestModeSupport, IMCDControlsUserLevelSupport, IMCDControlsVirtualInterfaceSupport
    {
        public TestMode TestMode { get; set; }
        public TestMode AllowedTestMode { get; set; }
        public UserLevel UserLevel { get; set; }
        public UserLevel AllowedUserLevel { get; set; }

        /// <summary>
        /// The control event that triggers the virtual interface.
        /// </summary>
        public string Event => "Click";
        public string SetEvent { get; set; }
        public string SetValue { get; set; }
        public string SetString { get; set; }
        public double DoubleValue { get; set; }
        public string StringValue { get; set; }

        public string Condition { get; set; }
    }
}
