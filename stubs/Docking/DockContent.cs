// Plain stand-in for the outside docking library's DockContent form and its DockContentHandler.
// The handler keeps the dock state of one content form and moves the form between the panes of a
// DockPanel (tab pages) and float windows.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.WinFormsUI.Docking
{
    public class DockContent : Form, IDockContent
    {
        public DockContent()
        {
            DockHandler = new DockContentHandler(this, GetPersistString);
            DockHandler.DropHandle = () =>
            {
                if (IsHandleCreated)
                {
                    DestroyHandle();
                }
            };
        }

        public DockContentHandler DockHandler { get; }

        /// <summary>
        /// Setting null takes the form out of its panel and makes it a top-level form again.
        /// </summary>
        public DockPanel DockPanel
        {
            get { return DockHandler.DockPanel; }
            set { DockHandler.DockPanel = value; }
        }

        public DockState DockState => DockHandler.DockState;

        public DockPane Pane => DockHandler.Pane;

        public bool IsHidden => DockHandler.IsHidden;

        public string TabText
        {
            get { return DockHandler.TabText; }
            set { DockHandler.TabText = value; }
        }

        public bool HideOnClose
        {
            get { return DockHandler.HideOnClose; }
            set { DockHandler.HideOnClose = value; }
        }

        public bool CloseButton
        {
            get { return DockHandler.CloseButton; }
            set { DockHandler.CloseButton = value; }
        }

        /// <summary>
        /// The string SaveAsXml stores for this content and LoadFromXml hands to the callback.
        /// </summary>
        public virtual string GetPersistString()
        {
            return GetType().ToString();
        }

        public void Show(DockPanel dockPanel)
        {
            DockHandler.Show(dockPanel);
        }

        public void Show(DockPanel dockPanel, DockState dockState)
        {
            DockHandler.Show(dockPanel, dockState);
        }

        public new void Hide()
        {
            DockHandler.Hide();
        }

        public new void Activate()
        {
            DockHandler.Activate();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!e.Cancel && e.CloseReason == CloseReason.UserClosing && HideOnClose && DockPanel != null)
            {
                e.Cancel = true;
                DockHandler.Hide();
            }
        }
    }

    public class DockContentHandler
    {
        private readonly GetPersistStringCallback getPersistStringCallback;
        private DockPanel dockPanel;
        private string tabText;
        private bool closeButton = true;
        private FormBorderStyle topLevelBorderStyle;

        public DockContentHandler(Form form, GetPersistStringCallback getPersistStringCallback)
        {
            Form = form;
            this.getPersistStringCallback = getPersistStringCallback;
            form.TextChanged += (sender, e) => Pane?.UpdateTab(this);
            form.Disposed += (sender, e) => DockPanel = null;
        }

        public Form Form { get; }

        public IDockContent Content => Form as IDockContent;

        public DockPane Pane { get; private set; }

        public bool IsHidden { get; private set; } = true;

        public bool HideOnClose { get; set; }

        public DockState DockState => dockPanel == null ? DockState.Unknown : IsHidden ? DockState.Hidden : VisibleState;

        /// <summary>
        /// The state the content has, or had before it was hidden.
        /// </summary>
        internal DockState VisibleState { get; set; }

        /// <summary>
        /// Screen bounds of the float window, kept while the content is docked or hidden.
        /// </summary>
        internal Rectangle FloatBounds { get; set; }

        /// <summary>
        /// Destroys the form's window after it became top-level again: under Mono a window that was
        /// a child keeps ignoring Close, so the next Show or ShowDialog must create a fresh one.
        /// </summary>
        internal Action DropHandle { get; set; }

        public string PersistString => getPersistStringCallback != null ? getPersistStringCallback() : Form.GetType().ToString();

        public string TabText
        {
            get { return string.IsNullOrEmpty(tabText) ? Form.Text : tabText; }
            set
            {
                tabText = value;
                Pane?.UpdateTab(this);
            }
        }

        public bool CloseButton
        {
            get { return closeButton; }
            set
            {
                closeButton = value;
                Pane?.UpdateTab(this);
            }
        }

        public DockPanel DockPanel
        {
            get { return dockPanel; }
            set
            {
                if (value == null)
                {
                    Detach();
                }
                else if (value != dockPanel)
                {
                    Show(value, DockState.Hidden);
                }
            }
        }

        public void Show(DockPanel panel)
        {
            Show(panel, DockState.Unknown);
        }

        /// <summary>
        /// Unknown shows the content in its last state, else as a document. The
        /// auto-hide states are shown docked at their side.
        /// </summary>
        public void Show(DockPanel panel, DockState state)
        {
            if (panel == null)
            {
                throw new ArgumentNullException(nameof(panel));
            }
            if (panel != dockPanel)
            {
                Detach();
                dockPanel = panel;
                panel.Add(this);
            }
            if (state == DockState.Hidden)
            {
                Hide();
                return;
            }
            if (state == DockState.Unknown)
            {
                state = VisibleState != DockState.Unknown ? VisibleState : DockState.Document;
            }
            if (!IsHidden && Pane != null && state == VisibleState)
            {
                Pane.Add(this);
                return;
            }
            RemoveFromPane();
            VisibleState = state;
            IsHidden = false;
            if (state == DockState.Float)
            {
                Rectangle bounds = FloatBounds;
                if (bounds.IsEmpty)
                {
                    bounds = new Rectangle(panel.IsHandleCreated ? panel.PointToScreen(new Point(50, 50)) : new Point(50, 50), Form.Size);
                }
                Pane = new FloatWindow(panel, bounds).Pane;
            }
            else
            {
                Pane = panel.GetPane(state);
            }
            Pane.Add(this);
        }

        public void Hide()
        {
            if (dockPanel == null)
            {
                Form.Visible = false;
                return;
            }
            RemoveFromPane();
            IsHidden = true;
        }

        public void Activate()
        {
            if (Pane == null)
            {
                Form.Activate();
                return;
            }
            Pane.Add(this);
            (Pane.FloatWindow ?? dockPanel.TopLevelControl as Form)?.Activate();
            Form.Focus();
        }

        /// <summary>
        /// Puts the form into a tab page (or another host) as a borderless child.
        /// </summary>
        internal void Embed(Control host)
        {
            if (Form.TopLevel)
            {
                topLevelBorderStyle = Form.FormBorderStyle;
                Form.Visible = false;
                Form.TopLevel = false;
                Form.FormBorderStyle = FormBorderStyle.None;
                Form.Dock = DockStyle.Fill;
            }
            if (Form.Parent != host)
            {
                Form.Parent = host;
            }
            Form.Visible = true;
        }

        private void RemoveFromPane()
        {
            DockPane pane = Pane;
            if (pane == null)
            {
                return;
            }
            if (pane.FloatWindow != null && !pane.FloatWindow.IsDisposed)
            {
                FloatBounds = pane.FloatWindow.Bounds;
            }
            Pane = null;
            if (!Form.IsDisposed && !Form.Disposing)
            {
                Form.Visible = false;
                Form.Parent = null;
            }
            pane.Remove(this);
        }

        private void Detach()
        {
            if (dockPanel == null)
            {
                return;
            }
            RemoveFromPane();
            dockPanel.Remove(this);
            dockPanel = null;
            IsHidden = true;
            if (!Form.IsDisposed && !Form.Disposing && !Form.TopLevel)
            {
                Form.Dock = DockStyle.None;
                Form.TopLevel = true;
                Form.FormBorderStyle = topLevelBorderStyle;
                Form.Visible = false;
                DropHandle?.Invoke();
            }
        }
    }
}
