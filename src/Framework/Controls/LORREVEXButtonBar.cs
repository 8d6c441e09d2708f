/*
 * Builds one Button for each non-empty caption in a semicolon-separated string and forwards every
 * click through ButtonClick. Each button's handler records its own index in clickedIndex first, so
 * a ButtonClick handler reading DoubleValue or StringValue sees the button just clicked. Both
 * values can also be set: DoubleValue stores an index as given, StringValue finds the index by
 * caption. Setting Buttons rebuilds the buttons but leaves clickedIndex as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// A row of buttons, one per caption in Buttons. A click raises ButtonClick with the clicked
    /// button as sender; DoubleValue is then its index, StringValue its caption.
    /// </summary>
    public class LORREVEXButtonBar : FlowLayoutPanel, IMCDControlsTestModeSupport, IMCDControlsUserLevelSupport, IMCDControlsVirtualInterfaceSupport
    {
        private string buttons = string.Empty;
        /// <summary>
        /// -1 means no button, and StringValue then reads as empty.
        /// </summary>
        private int clickedIndex = -1;

        public LORREVEXButtonBar()
        {
            Size = new Size(300, 32);
        }

        public event LORREVEXButtonBarClickEventHandler ButtonClick;

        public TestMode TestMode { get; set; }
        public TestMode AllowedTestMode { get; set; }
        public UserLevel UserLevel { get; set; }
        public UserLevel AllowedUserLevel { get; set; }

        /// <summary>
        /// The button captions, separated by ';'.
        /// </summary>
        public string Buttons
        {
            get { return buttons; }
            set
            {
                buttons = value ?? string.Empty;
                Controls.Clear();
                // Empty entries are dropped, so "A;;B" gives two buttons with indices 0 and 1.
                string[] captions = buttons.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < captions.Length; i++)
                {
                    // A fresh copy per pass, so each click handler captures its own index rather
                    // than the shared loop variable.
                    int index = i;
                    var button = new Button { Text = captions[i], AutoSize = true };
                    button.Click += (sender, e) =>
                    {
                        // Set before raising the event so handlers read the new index.
                        clickedIndex = index;
                        ButtonClick?.Invoke(sender, e);
                    };
                    Controls.Add(button);
                }
            }
        }

        /// <summary>
        /// The control event that triggers the virtual interface.
        /// </summary>
        public string Event => "ButtonClick";
        public string SetEvent { get; set; }
        public string SetValue { get; set; }
        public string SetString { get; set; }

        public double DoubleValue
        {
            get { return clickedIndex; }
            // The cast truncates, so 2.7 stores 2; an index with no button makes StringValue read
            // empty.
            set { clickedIndex = (int)value; }
        }

        public string StringValue
        {
            get { return clickedIndex >= 0 && clickedIndex < Controls.Count ? Controls[clickedIndex].Text : string.Empty; }
            set
            {
                clickedIndex = -1;
                for (int i = 0; i < Controls.Count; i++)
                {
                    // No match leaves -1; with duplicate captions the last match wins.
                    if (Controls[i].Text == value)
                        clickedIndex = i;
                }
            }
        }
    }
}
