using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Checked list box of the framework. DoubleValue is the selected index, StringValue the selected text.
    /// </summary>
    public class LORREVEXCheckedListBox : CheckedListBox, IMCDControlsTestModeSupport, IMCDControlsUserLevelSupport, IMCDControlsVirtualInterfaceSupport
    {
        public TestMode TestMode { get; set; }
        public TestMode AllowedTestMode { get; set; }
        public UserLevel UserLevel { get; set; }
        public UserLevel AllowedUserLevel { get; set; }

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

        /// <summary>
        /// Selects the item of that text; an unknown text is ignored.
        /// </summary>
        public string StringValue
        {
            get { return SelectedItem?.ToString() ?? string.Empty; }
            set
            {
                int index = FindStringExact(value);
                if (index >= 0)
                    SelectedIndex = index;
            }
        }
    }
}
