using System.Collections.Generic;

namespace LORREVEX.Framework.Designer
{
    /// <summary>
    /// A group of the toolbox, e.g. "Windows Forms".
    /// </summary>
    public class ToolboxTab
    {
        public ToolboxTab()
        {
            ToolboxItems = new ToolboxItemCollection();
        }

        public string Name { get; set; }

        public ToolboxItemCollection ToolboxItems { get; set; }
    }

    public class ToolboxTabCollection : List<ToolboxTab>
    {
    }
}
