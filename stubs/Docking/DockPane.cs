// Plain stand-in for the outside docking library's DockPane, FloatWindow and nested pane
// collections. A pane shows its contents as the tab pages of a TabControl; a floating content
// gets a FloatWindow (a top-level form) holding one pane.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LORREVEX.Framework.WinFormsUI.Docking
{
    public class DockPane : Panel
    {
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly Dictionary<DockContentHandler, TabPage> pages = new Dictionary<DockContentHandler, TabPage>();

        internal DockPane(DockPanel dockPanel, DockState dockState, FloatWindow floatWindow)
        {
            DockPanel = dockPanel;
            DockState = dockState;
            FloatWindow = floatWindow;
            Controls.Add(tabs);

            // Float, dock and close from the selected tab's context menu.
            var menu = new ContextMenuStrip();
            menu.Items.Add("Float", null, (sender, e) => Selected?.Show(DockPanel, DockState.Float));
            menu.Items.Add("Dock", null, (sender, e) => Selected?.Show(DockPanel, DockState.Document));
            menu.Items.Add("Close", null, (sender, e) => Selected?.Form.Close());
            menu.Opening += (sender, e) =>
            {
                e.Cancel = Selected == null;
                menu.Items[0].Visible = !IsFloat;
                menu.Items[1].Visible = IsFloat;
                menu.Items[0].Enabled = menu.Items[1].Enabled = DockPanel.AllowEndUserDocking;
                menu.Items[2].Enabled = Selected != null && Selected.CloseButton;
            };
            tabs.ContextMenuStrip = menu;
        }

        public DockPanel DockPanel { get; }

        public DockState DockState { get; }

        public bool IsFloat => FloatWindow != null;

        public FloatWindow FloatWindow { get; }

        /// <summary>
        /// The float window of a floating pane; a docked pane has no form of its own (null).
        /// </summary>
        public Form ParentForm => FloatWindow;

        /// <summary>
        /// Splitter beside a docked side pane.
        /// </summary>
        internal Splitter Splitter { get; set; }

        internal IEnumerable<DockContentHandler> Handlers => pages.Keys.ToList();

        private DockContentHandler Selected => pages.FirstOrDefault(p => p.Value == tabs.SelectedTab).Key;

        /// <summary>
        /// Adds the content as a tab page (or selects its page when it is there already) and shows
        /// the pane.
        /// </summary>
        internal void Add(DockContentHandler handler)
        {
            if (!pages.TryGetValue(handler, out TabPage page))
            {
                page = new TabPage();
                pages.Add(handler, page);
                tabs.TabPages.Add(page);
                UpdateTab(handler);
            }
            handler.Embed(page);
            tabs.SelectedTab = page;
            Visible = true;
            if (Splitter != null)
            {
                Splitter.Visible = true;
            }
            FloatWindow?.Show();
        }

        internal void Remove(DockContentHandler handler)
        {
            if (!pages.TryGetValue(handler, out TabPage page))
            {
                return;
            }
            pages.Remove(handler);
            if (!IsDisposed && !Disposing)
            {
                tabs.TabPages.Remove(page);
                page.Dispose();
            }
            if (pages.Count == 0)
            {
                if (FloatWindow != null)
                {
                    FloatWindow.CloseEmpty();
                }
                else if (Splitter != null)
                {
                    Visible = false;
                    Splitter.Visible = false;
                }
            }
        }

        internal void UpdateTab(DockContentHandler handler)
        {
            if (!pages.TryGetValue(handler, out TabPage page))
            {
                return;
            }
            page.Text = handler.TabText;
            Icon icon = handler.Form.Icon;
            if (DockPanel.ShowDocumentIcon && DockState == DockState.Document && icon != null)
            {
                if (tabs.ImageList == null)
                {
                    tabs.ImageList = new ImageList();
                }
                string key = handler.GetHashCode().ToString();
                if (!tabs.ImageList.Images.ContainsKey(key))
                {
                    tabs.ImageList.Images.Add(key, icon);
                }
                page.ImageKey = key;
            }
            else if (tabs.ImageList != null)
            {
                page.ImageKey = null;
            }
            if (FloatWindow != null)
            {
                FloatWindow.Text = handler.TabText;
                FloatWindow.ControlBox = handler.CloseButton;
            }
        }
    }

    public class FloatWindow : Form, INestedPanesContainer
    {
        private bool closingByUser;

        internal FloatWindow(DockPanel dockPanel, Rectangle bounds)
        {
            DockPanel = dockPanel;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Bounds = bounds;
            Owner = dockPanel.TopLevelControl as Form;
            Pane = new DockPane(dockPanel, DockState.Float, this) { Dock = DockStyle.Fill };
            Controls.Add(Pane);
        }

        public DockPanel DockPanel { get; }

        public DockPane Pane { get; }

        public DockState DockState => DockState.Float;

        public Rectangle DisplayingRectangle => ClientRectangle;

        public NestedPaneCollection NestedPanes => new NestedPaneCollection(new[] { Pane });

        public VisibleNestedPaneCollection VisibleNestedPanes => new VisibleNestedPaneCollection(Pane.Visible ? new[] { Pane } : new DockPane[0]);

        public bool IsFloat => true;

        /// <summary>
        /// The window's close box closes its contents; a content with HideOnClose is hidden.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.Cancel || e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            closingByUser = true;
            foreach (DockContentHandler handler in Pane.Handlers)
            {
                handler.Form.Close();
            }
            closingByUser = false;
            e.Cancel = Pane.Handlers.Any();
        }

        /// <summary>
        /// Called when the last content left the window. Disposal waits for the message loop so that
        /// an event of the window itself (menu click) can end first.
        /// </summary>
        internal void CloseEmpty()
        {
            if (closingByUser || IsDisposed || Disposing)
            {
                return;
            }
            Hide();
            if (DockPanel.IsHandleCreated && !DockPanel.IsDisposed)
            {
                DockPanel.BeginInvoke(new MethodInvoker(Dispose));
            }
            else
            {
                Dispose();
            }
        }
    }

    public class NestedPaneCollection : ReadOnlyCollection<DockPane>
    {
        internal NestedPaneCollection(IList<DockPane> panes) : base(panes)
        {
        }
    }

    public class VisibleNestedPaneCollection : ReadOnlyCollection<DockPane>
    {
        internal VisibleNestedPaneCollection(IList<DockPane> panes) : base(panes)
        {
        }
    }
}
