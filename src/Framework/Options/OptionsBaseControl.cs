/*
 * Arranges the options dialog body as a split view: pages given to AddPage become nodes of a tree
 * in the left panel, and each node keeps its page in Tag. Selecting a node moves that node's page
 * into the right panel. TreeLayout reads and writes the splitter width and the full path of the
 * selected node. The path is looked up among existing nodes, so pages must be added before a saved
 * layout is applied.
 */
using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework
{
    /// <summary>
    /// Body of the options dialog: the tree of pages on the left and the selected page on the
    /// right.
    /// </summary>
    public class OptionsBaseControl : UserControl
    {
        /// <summary>
        /// Tree width and selected page, kept so that a reopened dialog looks the same.
        /// </summary>
        public class TreeViewLayout
        {
            public int Width { get; set; }
            public string SelectedNode { get; set; }
        }

        private readonly SplitContainer splitContainer;

        public OptionsBaseControl()
        {
            // FixedPanel.Panel1 keeps the tree width when the dialog is resized, so only the page
            // panel grows.
            splitContainer = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            TreeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            // Any change of selection replaces the page shown on the right.
            TreeView.AfterSelect += (sender, e) => ShowPage(e.Node);
            splitContainer.Panel1.Controls.Add(TreeView);
            Controls.Add(splitContainer);
        }

        public TreeView TreeView { get; private set; }

        public TreeViewLayout TreeLayout
        {
            // FullPath joins the node texts with the tree's PathSeparator, for example
            // "Lines\Line\A".
            get { return new TreeViewLayout { Width = splitContainer.SplitterDistance, SelectedNode = TreeView.SelectedNode == null ? null : TreeView.SelectedNode.FullPath }; }
            set
            {
                // A width of 0, as in a new TreeViewLayout, leaves the splitter where it is.
                if (value.Width > 0)
                {
                    splitContainer.SplitterDistance = value.Width;
                }
                // A null or vanished path falls back to the first top-level node. With an empty
                // tree the selection is cleared.
                TreeView.SelectedNode = Find(TreeView.Nodes, value.SelectedNode) ?? (TreeView.Nodes.Count > 0 ? TreeView.Nodes[0] : null);
            }
        }

        /// <summary>
        /// Puts the page's node below the path in page.Nodes; a page with an InstanceName goes
        /// below a node named by its Title.
        /// </summary>
        public void AddPage(OptionsControl page)
        {
            // Example: Nodes {"Lines"}, Title "Line" and InstanceName "A" give Lines > Line > the
            // text from GetNodeText.
            TreeNodeCollection parent = TreeView.Nodes;
            foreach (string name in page.Nodes)
            {
                parent = FindOrAdd(parent, name).Nodes;
            }
            TreeNode node;
            if (page.InstanceName != string.Empty)
            {
                // Each instance gets a new child node, while the Title group node above it is
                // shared.
                node = FindOrAdd(parent, page.Title).Nodes.Add(page.GetNodeText());
            }
            else
            {
                node = FindOrAdd(parent, page.Title);
            }
            // Tag lets ShowPage find the page, and page.TreeNode lets the page reach its node.
            node.Tag = page;
            page.TreeNode = node;
        }

        /// <summary>
        /// Searches only the direct children, by exact text. It returns the first match or appends
        /// a new node.
        /// </summary>
        private static TreeNode FindOrAdd(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Text == text)
                {
                    return node;
                }
            }
            return nodes.Add(text);
        }

        /// <summary>
        /// Searches the whole tree depth-first. Comparing FullPath keeps equal texts under
        /// different parents apart.
        /// </summary>
        private static TreeNode Find(TreeNodeCollection nodes, string fullPath)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.FullPath == fullPath)
                {
                    return node;
                }
                TreeNode found = Find(node.Nodes, fullPath);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void ShowPage(TreeNode node)
        {
            // Clear only detaches the previous page without disposing it, so that page can be
            // shown again later.
            splitContainer.Panel2.Controls.Clear();
            // Group and path nodes have no Tag, so selecting one leaves the right panel empty.
            OptionsControl page = node == null ? null : node.Tag as OptionsControl;
            if (page != null)
            {
                page.Dock = DockStyle.Fill;
                page.AutoScroll = true;
                splitContainer.Panel2.Controls.Add(page);
            }
        }
    }
}
