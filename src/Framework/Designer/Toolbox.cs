using System.Windows.Forms;

namespace LORREVEX.Framework.Designer
{
    /// <summary>
    /// The designer's toolbox: one node per tab with the control types below it. FilePath names a
    /// toolbox file (see ToolboxXmlManager); without one the built-in types are listed.
    /// </summary>
    public class Toolbox : TreeView
    {
        private ToolboxTabCollection toolboxTabs;

        public Toolbox()
        {
            HideSelection = false;
        }

        public string FilePath { get; set; }

        public ToolboxTabCollection ToolboxTabs
        {
            get { return toolboxTabs; }
            set
            {
                toolboxTabs = value;
                BeginUpdate();
                Nodes.Clear();
                foreach (ToolboxTab tab in value ?? new ToolboxTabCollection())
                {
                    TreeNode tabNode = Nodes.Add(tab.Name);
                    foreach (ToolboxItem item in tab.ToolboxItems)
                    {
                        tabNode.Nodes.Add(new TreeNode(item.Name) { Tag = item });
                    }
                    tabNode.Expand();
                }
                EndUpdate();
            }
        }

        /// <summary>
        /// The selected control type, or null when a tab or nothing is selected.
        /// </summary>
        public ToolboxItem SelectedItem
        {
            get { return SelectedNode?.Tag as ToolboxItem; }
        }
    }
}
