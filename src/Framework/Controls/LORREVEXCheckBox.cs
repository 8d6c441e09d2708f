using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Check box of the framework. DoubleValue is 1 when checked, else 0; StringValue is "True" or
    /// "False".
    /// </summary>
    public class LORREVEXCheckBox : CheckBox, IMCDControlsTestModeSupport, IMCDControlsUserLevelSupport, IMCDControlsVirtualInterfaceSupport, IMCDControlsPersistValueSupport
    {
        public TestMode TestMode { get; set; }
        public TestMode AllowedTestMode { get; set; }
        public UserLevel UserLevel { get; set; }
        public UserLevel AllowedUserLevel { get; set; }

        public bool Persistent { get; set; }
        public string PersistentProperty => "Checked";

        /// <summary>
        /// The control event that triggers the virtual interface.
        /// </summary>
        public string Event => "CheckedChanged";
        public string SetEvent { get; set; }
        public string SetValue { get; set; }
        public string SetString { get; set; }

        /// <summary>
        /// Any value other than 0 checks the box.
        /// </summary>
        public double DoubleValue
        {
            get { return Checked ? 1 : 0; }
            set { Checked = value != 0; }
        }

        /// <summary>
        /// A string that is no bool is ignored.
        /// </summary>
        public string StringValue
        {
            get { return Checked.ToString(); }
            set
            {
                if (bool.TryParse(value, out bool check))
                    Checked = check;
            }
        }
    }
}
