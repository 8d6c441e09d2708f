/*
 * Feeds an external value into the logic. When input simulation is on, each ProcessCycle call
 * takes its bit from a debug I/O control. Otherwise it takes the bit from MainForm.GetValue for
 * the named Input, optionally reusing a value already fetched for the same name through the static
 * StoredGetValues dictionary that all nodes share. The bit goes to the output, with optional
 * inversion, and is mirrored back to the debug control. Any exception turns the node's border red
 * and is rethrown.
 */
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// Implements an input node
    /// </summary>
    public class InputNode : LogicNode
    {
        public InputNode(MainForm mainForm)
            : base(mainForm)
        {
            this.ShowOnDebugWindow = true;
            this.Input = string.Empty;
            this.Title = "IN";
            this.FillColor = Color.FromArgb(192, 255, 192);
            this.Optimize = true;
            this.OutputConnector = new OutputConnector();
            this.OutputConnector.Location = new Point(50, 45);
            this.OutputConnector.ParentLogicNode = this;
            this.Controls.Add(this.OutputConnector);
        }

        public override LogicNodeConfig ToConfig()
        {
            LogicNodeConfig config = base.ToConfig();

            config.Type = LogicNodeType.Input;
            config.InvertOutput = this.Invert;
            config.Input = this.Input;
            config.Optimize = this.Optimize;

            return config;
        }

        public override void FromConfig(LogicNodeConfig config)
        {
            base.FromConfig(config);

            this.Invert = config.InvertOutput;
            this.Input = config.Input;
            this.Optimize = config.Optimize;
        }

        // Processes the node
        public override bool ProcessCycle()
        {
            try
            {
                bool b;
                // Simulation needs both the debug control and the overview, plus the overview's
                // InputSimulation switch; the control's OutputState then serves as the source.
                if (this.DebugDigitalIoControl != null && this.LogicDesignersOverview != null && this.LogicDesignersOverview.InputSimulation)
                    b = this.DebugDigitalIoControl.OutputState;
                else if (this.Input != "")
                {
                    // With Optimize on, a name already in the shared store reuses that value
                    // instead of calling GetValue. With Optimize off, the value is always fetched
                    // but is still stored, so optimized nodes using the same name can reuse it.
                    if (!this.Optimize || !LogicNode.StoredGetValues.TryGetValue(this.Input, out b))
                    {
                        // Any non-zero value counts as High; for example 0.5 gives true and 0
                        // gives false.
                        b = this.MainForm.GetValue(this.Input, false, "GetValue") != 0d;
                        // Removing first lets Add replace an existing entry without throwing on a
                        // duplicate key.
                        LogicNode.StoredGetValues.Remove(this.Input);
                        LogicNode.StoredGetValues.Add(this.Input, b);
                    }
                }
                else
                    b = false;
                // Keeps the value from before inversion for the debug control's OutputState.
                bool input = b;
                this.OutputConnector.InternalStatus = b ? ConnectorStatus.High : ConnectorStatus.Low;
                if (this.Invert)
                    b = !b;
                this.OutputConnector.Status = b ? ConnectorStatus.High : ConnectorStatus.Low;
                if (this.ShowStatus)
                    this.Invalidate();
                if (this.DebugDigitalIoControl != null)
                {
                    this.DebugDigitalIoControl.OutputState = input;
                    if (this.DebugDigitalIoControl.Visible)
                        this.DebugDigitalIoControl.Update();
                }
                if (this.DebugDigitalIoControl != null && this.LogicDesignersOverview != null && this.LogicDesignersOverview.InputSimulation)
                {
                    // Under simulation the control's InputState shows the value after inversion.
                    this.DebugDigitalIoControl.InputState = b;
                    if (this.DebugDigitalIoControl.Visible)
                        this.DebugDigitalIoControl.Update();
                }
                return true;
            }
            catch (Exception)
            {
                // Marks the failing node on the diagram; throw; rethrows with the original stack
                // trace.
                this.BorderColor = Color.Red;
                throw;
            }
        }

        [Category("Logic node")]
        [Description("Use stored values during a cycle")]
        public bool Optimize { get; set; }

        [Category("Logic node")]
        [Description("Inverts the output")]
        public bool Invert
        {
            get
            {
                return this.OutputConnector.Invert;
            }
            set
            {
                this.OutputConnector.Invert = value;
                this.Invalidate();
            }
        }

        [Category("Logic node")]
        [Description("The input source for \"GetValue()\"")]
        public string Input { get; set; }

    [Category("Logic node")]
    [Description("Show the node on the debug window")]
    public bool ShowOnDebugWindow { get; set; }

    public override string ToString()
        {
            // Text and Comment are joined with a space and trimmed. If both are empty, the result
            // is Title followed by Input; otherwise it is Title followed by the joined text.
            string str = string.Format("{0} {1}", (object)this.Text, (object)this.Comment).Trim();
            return !string.IsNullOrEmpty(str) ? string.Format("{0} {1}", (object)this.Title, (object)str) : string.Format("{0} {1}", (object)this.Title, (object)this.Input);
        }
    }
}
