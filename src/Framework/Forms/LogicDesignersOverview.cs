using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.LogicDesigner;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Lists the logic designers (running or stopped, number of blocks) with a lamp pair for each
    /// input block shown on the debug window: the right lamp is the input's level, the left one the
    /// block's output. With input simulation on, the input blocks read the right lamp instead of
    /// their source, and a click on it toggles the level.
    /// </summary>
    public class LogicDesignersOverview : Card
    {
        private readonly LogicDesignersOverviewOptions options;
        private readonly LogicDesigner[] designers;
        private readonly CheckBox simulateCheckBox = new CheckBox { Text = "Simulate inputs", Dock = DockStyle.Top };
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };

        public LogicDesignersOverview(Logger.Logger logger, Trace trace, LogicDesignersOverviewOptions options, LogicDesigner[] designers)
            : base(logger, trace, options.CardName, options)
        {
            this.options = options;
            this.designers = designers;
            simulateCheckBox.CheckedChanged += (sender, e) => options.SimulateInputs = simulateCheckBox.Checked;
            Controls.Add(panel);
            Controls.Add(simulateCheckBox);
            foreach (LogicDesigner designer in designers)
            {
                designer.Changed += (sender, e) => FillOverview();
            }
            FillOverview();
        }

        /// <summary>
        /// The options' SimulateInputs, shown by the check box.
        /// </summary>
        public bool InputSimulation
        {
            get { return options.SimulateInputs; }
            set { options.SimulateInputs = value; simulateCheckBox.Checked = value; }
        }

        /// <summary>
        /// Rebuilds the list; the lamps of the input blocks are kept, so simulated levels stay.
        /// </summary>
        private void FillOverview()
        {
            simulateCheckBox.Checked = options.SimulateInputs;
            panel.SuspendLayout();
            foreach (Label label in panel.Controls.OfType<Label>().ToArray())
            {
                label.Dispose();
            }
            panel.Controls.Clear();
            foreach (LogicDesigner designer in designers)
            {
                AddRow(null, new Label { Text = string.Format("{0}: {1}, {2} blocks", designer.Text, designer.Running ? "running" : "stopped", designer.Nodes.Count),
                    Font = new Font(Font, FontStyle.Bold), AutoSize = true });
                foreach (InputNode node in designer.Nodes.OfType<InputNode>())
                {
                    node.DebugDigitalIoControl = node.ShowOnDebugWindow ? node.DebugDigitalIoControl ?? new DigitalIoControl() : null;
                    if (node.DebugDigitalIoControl != null)
                    {
                        AddRow(node.DebugDigitalIoControl, new Label { Text = node.ToString(), AutoSize = true });
                    }
                }
            }
            panel.ResumeLayout();
        }

        private void AddRow(Control control, Label label)
        {
            if (control != null)
            {
                panel.Controls.Add(control);
            }
            panel.Controls.Add(label);
            panel.SetFlowBreak(label, true);
        }
    }
}
