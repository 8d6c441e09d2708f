/*
 * Builds a five-item context menu whose items are shown or hidden through flag properties. A bold
 * title item holds the channel name. Two rule items follow, then a separator and a check item for
 * the lock rules state. Each rule item depends on two flags at once, the channel-part flag and its
 * own flag. UpdateRules recombines them whenever either kind of setter runs.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.LockRules
{
    /// <summary>
    /// Context menu of a lockable digital output: a channel part (title and the lock rules for
    /// each transition) and an IO card part (lock rules on or off).
    /// </summary>
    public class LockableDigitalOutputContextMenu : ContextMenuStrip
    {
        /// <summary>
        /// Disabled, so the title cannot be clicked; the constructor makes its font bold.
        /// </summary>
        private readonly ToolStripMenuItem channelMenuItem = new ToolStripMenuItem { Enabled = false };
        private readonly ToolStripMenuItem ruleLowToHighMenuItem = new ToolStripMenuItem("Lock rule Low to High");
        private readonly ToolStripMenuItem ruleHighToLowMenuItem = new ToolStripMenuItem("Lock rule High to Low");
        private readonly ToolStripSeparator separator = new ToolStripSeparator();
        private readonly ToolStripMenuItem lockRulesEnabledMenuItem = new ToolStripMenuItem("Lock rules enabled") { CheckOnClick = true };
        /// <summary>
        /// These flags keep the requested states apart from the items' Available. A rule item's
        /// Available is the AND of two flags, so it cannot be read back as either one.
        /// </summary>
        private bool channelContextVisible = true;
        private bool ruleLowToHighAvailable = true;
        private bool ruleHighToLowAvailable = true;

        public LockableDigitalOutputContextMenu()
        {
            channelMenuItem.Font = new Font(channelMenuItem.Font, FontStyle.Bold);
            Items.AddRange(new ToolStripItem[] { channelMenuItem, ruleLowToHighMenuItem, ruleHighToLowMenuItem, separator, lockRulesEnabledMenuItem });
        }

        public string ChannelName
        {
            get { return channelMenuItem.Text; }
            set { channelMenuItem.Text = value; }
        }

        public bool ChannelContextVisible
        {
            get { return channelContextVisible; }
            // One assignment sets the flag, the title and the separator. Hiding the channel part
            // also hides both rule items. Showing it again brings back only the rules still
            // flagged available.
            set { channelContextVisible = channelMenuItem.Available = separator.Available = value; UpdateRules(); }
        }

        public bool RuleLowToHighAvailable
        {
            get { return ruleLowToHighAvailable; }
            set { ruleLowToHighAvailable = value; UpdateRules(); }
        }

        public bool RuleHighToLowAvailable
        {
            get { return ruleHighToLowAvailable; }
            set { ruleHighToLowAvailable = value; UpdateRules(); }
        }

        public bool IOCardContextVisible
        {
            get { return lockRulesEnabledMenuItem.Available; }
            // Maps straight to the item's Available, with no stored copy.
            set { lockRulesEnabledMenuItem.Available = value; }
        }

        public bool LockRulesEnabledChecked
        {
            get { return lockRulesEnabledMenuItem.Checked; }
            set { lockRulesEnabledMenuItem.Checked = value; }
        }

        private void UpdateRules()
        {
            // A rule item shows only while the channel part is shown.
            ruleLowToHighMenuItem.Available = channelContextVisible && ruleLowToHighAvailable;
            ruleHighToLowMenuItem.Available = channelContextVisible && ruleHighToLowAvailable;
        }
    }
}
