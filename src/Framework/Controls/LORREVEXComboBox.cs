using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Combo box of the framework. DoubleValue is the selected index, StringValue the text.
    /// </summary>
    public class LORREVEXComboBox : ComboBox, IMCDControlsTestModeSupport, IMCDControlsUserLevelSupport, IMCDControlsVirtualInterfaceSupport, IMCDControlsPersistValueSupport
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
        public string Event => "SelectedIndexChanged";
        public string SetEvent { get; set; }
        public string SetValue { get; set; }
        public string SetString { get; set; }

        /// <summary>
        /// An index outside -1 .. Items.Count - 1 is ignored.
        /// </summary>
        public double DoubleValue
        {
            get { return SelectedIndex; }
            set
            {
                if (value >= -1 && value < Items.Count)
                    SelectedIndex = (int)value;
            }
        }

        public string StringValue
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
