/*
 * Produces a blinking signal. While the single enable input is active, each ProcessCycle call
 * compares Environment.TickCount with the tick of the last edge. It toggles the output once the
 * current phase has lasted longer than HighTime or LowTime milliseconds. The phase and its start
 * tick live in lastStatus and lastTime, and ProcessCycle, Reset and the InitStatus setter all
 * write them. ToConfig and FromConfig carry the two durations in the config's InputHoldTime and
 * OutputHoldTime fields, so the two methods must keep the same mapping.
 */
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.LogicDesigner;
using System.ComponentModel;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// Implements a flash node
    /// </summary>
    public class FlashNode : LogicNode
    {
        #region  Fields 
    
        /// <summary>
        /// The phase that Reset restores. It is written only through InitStatus, whose setter also
        /// copies it into lastStatus.
        /// </summary>
        private ConnectorStatus initStatus;
        /// <summary>
        /// The current blink phase before output inversion; High means the node is in its high
        /// phase whatever InvertOutput says.
        /// </summary>
        private ConnectorStatus lastStatus;

        /// <summary>
        /// TickCount at the start of the current phase, or at the last cycle in which the enable
        /// input was inactive.
        /// </summary>
        private int lastTime;
        #endregion
        #region Methods
        
        public override void Reset()
        {
            // Only the phase is restored here, and lastTime keeps its value, so the first phase
            // after a reset is timed from the last recorded edge.
            this.lastStatus = this.initStatus;
            this.Invalidate();
        }

        public FlashNode(MainForm mainForm)
            : base(mainForm)
        {
            // Starting the clock here means the first phase times out LowTime or HighTime
            // milliseconds after the node is created.
            this.lastTime = System.Environment.TickCount;
            this.lastStatus = this.InitStatus;
            
            Title = "Flash";
            FillColor = Color.FromArgb(192, 192, 255);
            this.OutputConnector = new OutputConnector();
            this.OutputConnector.Location = new Point(50, 45);
            this.OutputConnector.ParentLogicNode = this;
            this.Controls.Add(this.OutputConnector);
            this.InputConnectors = new InputConnector[1];
            this.InputConnectors[0] = new InputConnector();
            this.InputConnectors[0].Location = new Point(0, 45);
            this.InputConnectors[0].ParentLogicNode = this;
            this.InputConnectors[0].LineFactor = 0.5;
            this.InputConnectors[0].Title = "E";
            this.Controls.Add(this.InputConnectors[0]);
        }

        public override LogicNodeConfig ToConfig()
        {
            LogicNodeConfig config = base.ToConfig();

            config.Type = LogicNodeType.Flash;
            config.InitStatus = this.InitStatus;
            // HighTime travels in InputHoldTime and LowTime in OutputHoldTime; FromConfig reads
            // them back in the same way.
            config.InputHoldTime = this.HighTime;
            config.OutputHoldTime = this.LowTime;
            config.InvertOutput = this.InvertOutput;
            config.InvertInput1 = this.InvertEnableInput;

            return config;
        }

        public override void FromConfig(LogicNodeConfig config)
        {
            base.FromConfig(config);

            this.InitStatus = config.InitStatus;
            this.HighTime = config.InputHoldTime;
            this.LowTime = config.OutputHoldTime;
            this.InvertOutput = config.InvertOutput;
            this.InvertEnableInput = config.InvertInput1;
        }

        /// <summary>
        /// Processes the node
        /// </summary>
        /// <returns>true if the node was already processed</returns>
        public override bool ProcessCycle()
        {
            bool processed = false;
            // An unlinked enable input counts as active, and InvertEnableInput is not applied to
            // it, so an unwired node blinks freely.
            bool enable = true;
            InputConnector inputConnector = this.InputConnectors[0];
            
            // Get enable input
            if (inputConnector.LinkedConnector != null)
            {
                // An Undefined upstream value leaves processed false, so the whole cycle is
                // skipped, false is returned and the output keeps its previous value.
                if (inputConnector.LinkedConnector.Status != ConnectorStatus.Undefined)
                {
                    enable = inputConnector.LinkedConnector.Status == ConnectorStatus.High;

                    processed = true;
                    
                    // Status records the raw linked value, while InternalStatus records it after
                    // inversion, which is the value the logic uses.
                    inputConnector.Status = enable ? ConnectorStatus.High : ConnectorStatus.Low;
                    if (this.InvertEnableInput)
                        enable = !enable;
                    inputConnector.InternalStatus = enable ? ConnectorStatus.High : ConnectorStatus.Low;
                }
            }
            else
                processed = true;
            
            if (processed)
            {
                bool status;
                
                if (!enable)
                {
                    status = false;
                    // Holding the clock at the current tick while disabled means that, once
                    // enabled, the output stays low for LowTime before the first high phase.
                    this.lastTime = System.Environment.TickCount;
                    this.lastStatus = ConnectorStatus.Low;
                }
                else
                {
                    status = this.lastStatus == ConnectorStatus.High;

                    if (this.lastStatus == ConnectorStatus.High)
                    {
                        // Subtracting int tick counts stays correct when TickCount wraps, in the
                        // default unchecked context. Example with HighTime 500: a phase that
                        // starts at tick 10000 ends in the first cycle run at tick 10501 or later,
                        // so the real length is rounded up to the spacing between cycles.
                        if (System.Environment.TickCount - this.lastTime > this.HighTime)
                        {
                            status = false;
                            this.lastTime = System.Environment.TickCount;
                            this.lastStatus = ConnectorStatus.Low;
                        }
                    }
                    else
                    {
                        if (System.Environment.TickCount - this.lastTime > this.LowTime)
                        {
                            status = true;
                            this.lastTime = System.Environment.TickCount;
                            this.lastStatus = ConnectorStatus.High;
                        }
                    }
                }
                
                // InternalStatus holds the phase before output inversion, and Status holds what
                // linked inputs read.
                this.OutputConnector.InternalStatus = status ? ConnectorStatus.High : ConnectorStatus.Low;
            
                if (this.InvertOutput)
                    status = !status;

                this.OutputConnector.Status = status ? ConnectorStatus.High : ConnectorStatus.Low;

                if (this.ShowStatus)
                    this.Invalidate();
                
                return true;
            }
            else
                return false;
        }
        
        
        #endregion
        
        #region Properties
        [Category("Logic node")]
        [Description("The low time [ms]")]
        public int LowTime { get; set; }

        [Category("Logic node")]
        [Description("The high time [ms]")]
        public int HighTime { get; set; }

        [Category("Logic node")]
        [Description("The stored initial state")]
        public ConnectorStatus InitStatus
        {
            get { return this.initStatus; }
            set { this.initStatus = value;
            this.lastStatus = value; }
        }

        [Category("Logic node")]
        [Description("Inverts the enable input")]
        public bool InvertEnableInput
        {
            get { return this.InputConnectors[0].Invert; }
            set { this.InputConnectors[0].Invert = value;
                    this.Invalidate(); }
              
        }

        [Category("Logic node")]
        [Description("Inverts the output")]
        public bool InvertOutput
        {
            get { return this.OutputConnector.Invert; }
            set { this.OutputConnector.Invert = value;
                this.Invalidate(); }
        }

        #endregion
    }
}
