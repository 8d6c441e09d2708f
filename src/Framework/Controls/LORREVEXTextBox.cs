using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Text box of the framework. StringValue is the text, DoubleValue the text as a number.
    /// </summary>
    public class LORREVEXTextBox : TextBox, IMCDControlsTestModeSupport, IMCDControlsUserLevelSupport, IMCDControlsVirtualInterfaceSupport, IMCDControlsPersistValueSupport
    {
        public TestMode TestMode { get; set; }
        public TestMode AllowedTestMode { get; set; }
        public UserLevel UserLevel { get; set; }
        public UserLevel AllowedUserLevel { get; set; }

        public bool Persistent { get; set; }
        public string PersistentProperty => "Text";

        /// <summary>
        /// The control event that triggers the virtual interface.
        /// </summary>
        public string Event => "TextChanged";
        public string SetEvent { get; set; }
        public string SetValue { get; set; }
        public string SetString { get; set; }

        /// <summary>
        /// Text that is no number reads as 0.
        /// </summary>
        public double DoubleValue
        {
            get { return double.TryParse(Text, out double value) ? value : 0; }
            set { Text = value.ToString(); }
        }

        public string StringValue
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
