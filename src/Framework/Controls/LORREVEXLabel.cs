/*
 * Label that adds only the test-mode and user-level properties of its two interfaces, with no
 * value or event for the virtual interface.
 */
using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Label of the framework.
    /// </summary>
    public class LORREVEXLabel : Label, IMCDControlsTestModeSupport, IMCDControlsUserLevelSupport
    {
        public TestMode TestMode { get; set; }
        public TestMode AllowedTestMode { get; set; }
        public UserLevel UserLevel { get; set; }
        public UserLevel AllowedUserLevel { get; set; }
    }
}
