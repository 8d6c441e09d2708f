/*
 * Edits and runs a network of logic blocks. Blocks are WinForms controls placed on a scrolling,
 * double-buffered panel, and links are lines painted between their connectors. Mouse handlers on
 * every block and connector turn press, move and release into selecting, dragging (snapped to the
 * grid) or linking, and ToPanel brings every point into panel coordinates. Adding, deleting,
 * linking, unlinking and property edits go through DesignChanged, which drops the cached
 * processing order so it is rebuilt on next use. A WinForms timer calls ProcessCycle, and the
 * design is read from the options at construction and written back by UpdateOptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Framework.LogicDesigner;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Shows the logic blocks of its LogicDesignerConfig on a grid. The tool bar adds blocks, a
    /// block is moved by dragging it, an output is linked by dragging it onto an input, and a
    /// click on a linked input unlinks it. The property grid edits the selected block, or the
    /// designer's settings when none is selected. While started, every Interval ms the blocks are
    /// processed once, each after the blocks that drive its inputs. UpdateOptions writes the
    /// design back into the options, so it is saved with the setup.
    /// </summary>
    public class LogicDesigner : Card
    {
        /// <summary>
        /// One tool bar button per entry, in this order; each entry has a case in CreateNode, so
        /// the buttons never create null.
        /// </summary>
        private static readonly LogicNodeType[] nodeTypes = { LogicNodeType.AND, LogicNodeType.AND4, LogicNodeType.Input, LogicNodeType.High,
            LogicNodeType.FlipFlop, LogicNodeType.EdgeAndPulse, LogicNodeType.Flash, LogicNodeType.Debouncer, LogicNodeType.Comment };
        private readonly LogicDesignerOptions options;
        private readonly MainForm mainForm;
        private readonly List<LogicNode> nodes = new List<LogicNode>();
        private readonly Timer timer = new Timer();
        private readonly DesignPanel designPanel = new DesignPanel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.White };
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Right, Width = 250 };
        /// <summary>
        /// Null after every DesignChanged; the ProcessingOrder property rebuilds it on first use.
        /// </summary>
        private List<LogicNode> processingOrder;
        private LogicNode selectedNode;
        private LogicNode draggedNode;
        /// <summary>
        /// Set from mouse down on an output until mouse up; while set, moves draw a temporary link
        /// to linkEnd instead of dragging a block.
        /// </summary>
        private OutputConnector linkSource;
        /// <summary>
        /// Press point minus the block's top-left, so a dragged block keeps its grip point and does
        /// not jump to the cursor.
        /// </summary>
        private Point dragOffset;
        private Point linkEnd;

        public LogicDesigner(Logger.Logger logger, Trace trace, LogicDesignerOptions options, string instanceName, MainForm mainForm)
            : base(logger, trace, instanceName, options)
        {
            this.options = options;
            this.mainForm = mainForm;
            var toolStrip = new ToolStrip();
            foreach (LogicNodeType type in nodeTypes)
            {
                // Each button creates the type of its own loop pass.
                toolStrip.Items.Add(type.ToString(), null, (sender, e) =>
                {
                    LogicNode node = CreateNode(type);
                    // New blocks are staggered diagonally and the pattern repeats every ten
                    // blocks, e.g. with 12 blocks present the offset is 12 % 10 * 20 = 40, giving
                    // (60, 60) before snapping.
                    node.Location = Snap(new Point(20 + nodes.Count % 10 * 20, 20 + nodes.Count % 10 * 20));
                    AddNode(node);
                    SelectNode(node);
                });
            }
            toolStrip.Items.Add(new ToolStripSeparator());
            // Does nothing when no block is selected, since DeleteNode ignores null.
            toolStrip.Items.Add("Delete", null, (sender, e) => DeleteNode(selectedNode));
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add("Start", null, (sender, e) => Start());
            toolStrip.Items.Add("Stop", null, (sender, e) => Stop());
            propertyGrid.PropertySort = options.PropertyGridSort;
            // Keeps the chosen sort in the options so it is saved with the setup.
            propertyGrid.PropertySortChanged += (sender, e) => options.PropertyGridSort = propertyGrid.PropertySort;
            propertyGrid.PropertyValueChanged += OnPropertyValueChanged;
            designPanel.Paint += OnDesignPanelPaint;
            // Presses on a block or connector go to that control's own handlers, so this only
            // fires on empty panel space and clears the selection.
            designPanel.MouseDown += (sender, e) => SelectNode(null);
            // The Fill panel is added first, so the Right and Top docked controls added after it
            // are laid out first and the panel fills what is left.
            Controls.Add(designPanel);
            Controls.Add(propertyGrid);
            Controls.Add(toolStrip);
            timer.Tick += OnTimerTick;
            // ApplyConfig runs after loading so loaded blocks get ShowStatus and the panel gets
            // font and scroll size; SelectNode(null) then puts the designer's settings in the
            // property grid.
            LoadDesign();
            ApplyConfig();
            SelectNode(null);
        }

        /// <summary>
        /// Raised when blocks were added, deleted or edited, and when the designer starts or stops.
        /// </summary>
        public event EventHandler Changed;

        public LogicDesignerConfig Config
        {
            get { return options.LogicDesignerConfig; }
        }

        /// <summary>
        /// A read-only view; blocks are added and removed only through AddNode and DeleteNode,
        /// which keep the panel and cached order in step.
        /// </summary>
        public IList<LogicNode> Nodes
        {
            get { return nodes.AsReadOnly(); }
        }

        /// <summary>
        /// All designers of the setup, this one included.
        /// </summary>
        public LogicDesigner[] Designers { get; private set; }

        public bool Running
        {
            get { return timer.Enabled; }
        }

        public void SetDesigners(LogicDesigner[] designers)
        {
            Designers = designers;
        }

        public void Start()
        {
            if (!Running)
            {
                foreach (LogicNode node in nodes)
                {
                    // Every block is reset before the timer starts, so each run begins from the
                    // blocks' initial state.
                    node.Reset();
                }
                // The WinForms timer rejects intervals below 1 ms, so a zero or negative setting
                // is raised to 1.
                timer.Interval = Math.Max(1, Config.Interval);
                timer.Start();
                OnChanged();
            }
        }

        public void Stop()
        {
            if (Running)
            {
                timer.Stop();
                // Repaints so links go back to black, as DrawLink colours them only while running.
                designPanel.Invalidate();
                OnChanged();
            }
        }

        /// <summary>
        /// Processes every block once. A block that still waits for an Undefined input is tried
        /// again after the others, as long as a pass makes progress.
        /// </summary>
        public void ProcessCycle()
        {
            // The static StoredGetValues collection is shared by all blocks and emptied before
            // each cycle.
            LogicNode.StoredGetValues.Clear();
            var waiting = new List<LogicNode>(ProcessingOrder);
            int count;
            do
            {
                count = waiting.Count;
                // A block whose ProcessCycle returns true is done for this cycle; the others stay
                // for the next pass.
                waiting.RemoveAll(node => node.ProcessCycle());
            }
            while (waiting.Count > 0 && waiting.Count < count);
            if (Config.ShowStatus)
            {
                designPanel.Invalidate();
            }
        }

        public override void UpdateOptions(bool withLayout)
        {
            base.UpdateOptions(withLayout);
            Config.LogicNodeConfigs = nodes.Select(node =>
            {
                LogicNodeConfig config = node.ToConfig();
                // AutoScrollPosition is zero or negative, so subtracting it stores the location in
                // unscrolled layout coordinates, e.g. a block at Left 40 with the view scrolled by
                // 100 is saved as X 140.
                config.Location = new Point(node.Left - designPanel.AutoScrollPosition.X, node.Top - designPanel.AutoScrollPosition.Y);
                // A link is saved as the index of the block whose output it reads, -1 for none.
                config.InputConnectors = node.InputConnectors.Select(input => new ConnectorConfig
                {
                    Invert = input.Invert,
                    LinkedLocigNode = input.LinkedConnector == null ? -1 : nodes.IndexOf(input.LinkedConnector.ParentLogicNode)
                }).ToArray();
                return config;
            }).ToList();
        }

        public override void OnInitializeFormsCompleted()
        {
            base.OnInitializeFormsCompleted();
            // AutoStart waits until all forms are initialized.
            if (Config.AutoStart)
            {
                Start();
            }
        }

        public override void Deinitialize()
        {
            // Stopped before disposal so no tick runs during teardown.
            timer.Stop();
            timer.Dispose();
            base.Deinitialize();
        }

        private LogicNode CreateNode(LogicNodeType type)
        {
            switch (type)
            {
                case LogicNodeType.AND: return new ANDNode(mainForm);
                case LogicNodeType.AND4: return new AND4Node(mainForm);
                case LogicNodeType.Input: return new InputNode(mainForm);
                case LogicNodeType.High: return new HighNode(mainForm);
                case LogicNodeType.FlipFlop: return new FlipFlopNode(mainForm);
                case LogicNodeType.EdgeAndPulse: return new EdgeAndPulseNode(mainForm);
                case LogicNodeType.Flash: return new FlashNode(mainForm);
                case LogicNodeType.Debouncer: return new DebouncerNode(mainForm);
                case LogicNodeType.Comment: return new CommentNode(mainForm);
                // Unknown types give null, which LoadDesign logs and skips.
                default: return null;
            }
        }

        private void LoadDesign()
        {
            List<LogicNodeConfig> configs = Config.LogicNodeConfigs;
            var loaded = new List<LogicNode>();
            foreach (LogicNodeConfig config in configs)
            {
                LogicNode node = CreateNode(config.Type);
                if (node == null)
                {
                    Logger.Log(InstanceName, LogLevel.Warning, "Logic block type not supported: " + config.Type);
                }
                else
                {
                    node.FromConfig(config);
                    AddNode(node);
                }
                // Null is kept in loaded so its indices match the saved link indices, which count
                // every saved block.
                loaded.Add(node);
            }
            for (int i = 0; i < configs.Count; i++)
            {
                // Only inputs present both in the saved config and in the new block are relinked;
                // extra saved or new inputs are left unlinked.
                for (int j = 0; loaded[i] != null && configs[i].InputConnectors != null && j < Math.Min(configs[i].InputConnectors.Length, loaded[i].InputConnectors.Length); j++)
                {
                    int linked = configs[i].InputConnectors[j].LinkedLocigNode;
                    // Links to an index out of range or to a skipped block are dropped.
                    if (linked >= 0 && linked < loaded.Count && loaded[linked] != null)
                    {
                        loaded[i].InputConnectors[j].LinkedConnector = loaded[linked].OutputConnector;
                    }
                }
            }
        }

        private void AddNode(LogicNode node)
        {
            node.ShowStatus = Config.ShowStatus;
            // Handlers are also attached to the block's child controls, so presses on connectors
            // reach OnNodeMouseDown; controls added to a block later get none.
            foreach (Control control in new Control[] { node }.Concat(node.Controls.Cast<Control>()))
            {
                control.MouseDown += OnNodeMouseDown;
                control.MouseMove += OnNodeMouseMove;
                control.MouseUp += OnNodeMouseUp;
            }
            nodes.Add(node);
            designPanel.Controls.Add(node);
            DesignChanged();
        }

        private void DeleteNode(LogicNode node)
        {
            if (node != null)
            {
                // Every input reading the deleted block's output is unlinked first, so no link
                // points at a removed block.
                foreach (InputConnector input in nodes.SelectMany(other => other.InputConnectors).Where(input => input.LinkedConnector == node.OutputConnector))
                {
                    input.LinkedConnector = null;
                }
                nodes.Remove(node);
                // Disposing the control also removes it from designPanel.
                node.Dispose();
                SelectNode(null);
                DesignChanged();
            }
        }

        private void SelectNode(LogicNode node)
        {
            selectedNode = node;
            // With no block selected, the grid edits the designer's own LogicDesignerConfig.
            propertyGrid.SelectedObject = node ?? (object)Config;
            designPanel.Invalidate();
        }

        private void DesignChanged()
        {
            processingOrder = null;
            designPanel.Invalidate();
            OnChanged();
        }

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private void ApplyConfig()
        {
            // Font sizes must be positive, so the size is at least 1.
            designPanel.Font = new Font(Font.FontFamily, Math.Max(1f, Config.FontSize));
            designPanel.AutoScrollMinSize = Config.LayoutSize;
            timer.Interval = Math.Max(1, Config.Interval);
            foreach (LogicNode node in nodes)
            {
                node.ShowStatus = Config.ShowStatus;
            }
            designPanel.Invalidate();
        }

        /// <summary>
        /// A block comes after the blocks that drive its inputs; within a loop the first remaining
        /// block goes first and reads the others' values of the previous cycle.
        /// </summary>
        private List<LogicNode> ProcessingOrder
        {
            get { return processingOrder ?? (processingOrder = GetProcessingOrder()); }
        }

        private List<LogicNode> GetProcessingOrder()
        {
            // Blocks whose CanProcess is false are left out of the order and never processed.
            List<LogicNode> rest = nodes.Where(node => node.CanProcess()).ToList();
            var order = new List<LogicNode>();
            while (rest.Count > 0)
            {
                // Takes the first block whose linked inputs all come from blocks already ordered
                // or not processed; in a loop none qualifies and rest[0] is taken. With A fed by B
                // and C, and B fed by A, the order is C, A, B.
                LogicNode next = rest.FirstOrDefault(node => node.InputConnectors.All(input => input.LinkedConnector == null ||
                    !rest.Contains(input.LinkedConnector.ParentLogicNode))) ?? rest[0];
                order.Add(next);
                rest.Remove(next);
            }
            return order;
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            try
            {
                ProcessCycle();
            }
            catch (Exception ex)
            {
                Logger.Log(InstanceName, LogLevel.Error, ex);
                // Without HaltOnError the timer keeps running and the next tick tries again.
                if (Config.HaltOnError)
                {
                    Stop();
                }
            }
        }

        private void OnPropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // No selected block means the designer's settings were edited, so they are applied to
            // the panel, timer and blocks.
            if (selectedNode == null)
            {
                ApplyConfig();
            }
            selectedNode?.Invalidate();
            DesignChanged();
        }

        private void OnNodeMouseDown(object sender, MouseEventArgs e)
        {
            var control = (Control)sender;
            // Senders are either a block or one of its child controls, which are cast to Connector
            // to reach their block.
            LogicNode node = control as LogicNode ?? ((Connector)control).ParentLogicNode;
            SelectNode(node);
            var input = control as InputConnector;
            // An output starts a link with any button; a linked input is unlinked; anything else
            // starts a drag only with the left button, so an unlinked input drags its block.
            if (control is OutputConnector)
            {
                linkSource = (OutputConnector)control;
                linkEnd = ToPanel(control, e.Location);
            }
            else if (input != null && input.LinkedConnector != null)
            {
                input.LinkedConnector = null;
                DesignChanged();
            }
            else if (e.Button == MouseButtons.Left)
            {
                draggedNode = node;
                dragOffset = new Point(ToPanel(control, e.Location).X - node.Left, ToPanel(control, e.Location).Y - node.Top);
            }
        }

        private void OnNodeMouseMove(object sender, MouseEventArgs e)
        {
            // WinForms keeps sending moves to the control pressed on, so the sender's point is
            // converted to panel coordinates before use.
            Point point = ToPanel((Control)sender, e.Location);
            if (linkSource != null)
            {
                linkEnd = point;
                designPanel.Invalidate();
            }
            else if (draggedNode != null)
            {
                draggedNode.Location = Snap(new Point(point.X - dragOffset.X, point.Y - dragOffset.Y));
                designPanel.Invalidate();
            }
        }

        private void OnNodeMouseUp(object sender, MouseEventArgs e)
        {
            if (linkSource != null)
            {
                Point point = ToPanel((Control)sender, e.Location);
                // Hit-tests the release point against every input of every block in panel
                // coordinates; the first one containing it wins.
                InputConnector input = nodes.SelectMany(node => node.InputConnectors)
                    .FirstOrDefault(connector => new Rectangle(ToPanel(connector, Point.Empty), connector.Size).Contains(point));
                // A release off any input, or on an input of the source's own block, makes no
                // link.
                if (input != null && input.ParentLogicNode != linkSource.ParentLogicNode)
                {
                    input.LinkedConnector = linkSource;
                }
                linkSource = null;
                // Called even with no new link, so the temporary line is erased.
                DesignChanged();
            }
            draggedNode = null;
        }

        private Point ToPanel(Control control, Point point)
        {
            // The control must lie inside designPanel; each parent's location is added, e.g. (2,
            // 3) in a connector at (5, 10) of a block at (100, 40) becomes (107, 53).
            for (; control != designPanel; control = control.Parent)
            {
                point.Offset(control.Location);
            }
            return point;
        }

        private Point Snap(Point point)
        {
            Point origin = designPanel.AutoScrollPosition;
            // Without snapping, or with a grid of zero or less, a grid of 1 leaves points
            // unchanged.
            int grid = Config.SnapToGrid && Config.GridSize > 0 ? Config.GridSize : 1;
            // Rounds to the nearest grid line in unscrolled coordinates, clamps at 0 and scrolls
            // back, e.g. grid 10, origin 0: 24 gives 20, 25 gives 30.
            return new Point(Math.Max(0, (point.X - origin.X + grid / 2) / grid * grid) + origin.X,
                Math.Max(0, (point.Y - origin.Y + grid / 2) / grid * grid) + origin.Y);
        }

        private Point Center(Connector connector)
        {
            // Assumes the connector is a direct child of its block, so the two offsets sum to
            // panel coordinates.
            return new Point(connector.ParentLogicNode.Left + connector.Left + connector.Width / 2, connector.ParentLogicNode.Top + connector.Top + connector.Height / 2);
        }

        private void DrawLink(Graphics graphics, OutputConnector output, Point to, double lineFactor)
        {
            Point from = Center(output);
            // The vertical jog sits at lineFactor of the way across, e.g. from (100, 50) to (200,
            // 80) with 0.5 the points are (100, 50), (150, 50), (150, 80), (200, 80).
            int middle = from.X + (int)((to.X - from.X) * lineFactor);
            // While running with ShowStatus (repainted each cycle), a link shows the level it carries: green High, red Low.
            Color color = !Running || !Config.ShowStatus ? Color.Black : output.Status == ConnectorStatus.High ? Color.Green : output.Status == ConnectorStatus.Low ? Color.Red : Color.Gray;
            using (var pen = new Pen(color, 2f))
            {
                graphics.DrawLines(pen, new[] { from, new Point(middle, from.Y), new Point(middle, to.Y), to });
            }
        }

        private void OnDesignPanelPaint(object sender, PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            int grid = Config.GridSize;
            // Grids of 2 px or less are not drawn.
            if (Config.DrawGrid && grid > 2)
            {
                Point origin = designPanel.AutoScrollPosition;
                // The double modulo gives a first dot in 0..grid-1 even for a negative origin,
                // e.g. origin -23 and grid 10 gives 7, so dots move with scrolling.
                for (int x = (origin.X % grid + grid) % grid; x < designPanel.ClientSize.Width; x += grid)
                {
                    for (int y = (origin.Y % grid + grid) % grid; y < designPanel.ClientSize.Height; y += grid)
                    {
                        graphics.FillRectangle(Brushes.DarkGray, x, y, 1, 1);
                    }
                }
            }
            foreach (LogicNode node in nodes)
            {
                foreach (InputConnector input in node.InputConnectors.Where(input => input.LinkedConnector != null))
                {
                    DrawLink(graphics, input.LinkedConnector, Center(input), input.LineFactor);
                }
                // Comments are drawn to the right of the block, in a box CommentsWidth wide and as
                // tall as the block.
                if (Config.ShowComments && !(node is CommentNode) && node.Comment != string.Empty)
                {
                    ColorHelper color = Config.CommentsForeColorHelper;
                    using (var brush = new SolidBrush(Color.FromArgb(color.R, color.G, color.B)))
                    {
                        graphics.DrawString(node.Comment, designPanel.Font, brush, new RectangleF(node.Right + 4, node.Top, Config.CommentsWidth, node.Height));
                    }
                }
                // The number drawn above a block is its 1-based place in the processing order;
                // blocks left out of the order get none.
                if (Config.ShowProcessingIndex && ProcessingOrder.Contains(node))
                {
                    graphics.DrawString((ProcessingOrder.IndexOf(node) + 1).ToString(), designPanel.Font, Brushes.Blue, node.Left, node.Top - designPanel.Font.Height);
                }
            }
            if (linkSource != null)
            {
                DrawLink(graphics, linkSource, linkEnd, 0.5);
            }
            if (selectedNode != null)
            {
                // Drawn on the panel 2 px outside the block, so only the outline around the block
                // control shows.
                graphics.DrawRectangle(Pens.Blue, Rectangle.Inflate(selectedNode.Bounds, 2, 2));
            }
        }

        /// <summary>
        /// A double-buffered panel, so the grid and the links do not flicker while dragging.
        /// </summary>
        private class DesignPanel : Panel
        {
            public DesignPanel()
            {
                DoubleBuffered = true;
                // ResizeRedraw repaints the whole panel on resize, so the grid dots are drawn
                // again at the new size.
                ResizeRedraw = true;
            }
        }
    }
}
