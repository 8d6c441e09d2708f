/*
 * Stores one bit driven by a set input and a reset input. ProcessCycle reads both linked outputs,
 * applies each input's inversion flag, then sets, clears or holds the bit kept in lastStatus and
 * drives the output from it. When both inputs are active, FlipFlopType chooses between holding,
 * resetting and setting, and the same property's setter also updates the node title. InitStatus
 * seeds lastStatus and Reset restores it. ToConfig and FromConfig map the inversion flags to
 * InvertInput1 and InvertInput2 in input order.
 */
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.LogicDesigner;
using System;
using System.ComponentModel;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// Implementiert einen Flip-Flop Node
    /// </summary>
    public class FlipFlopNode : LogicNode
    {
        #region  Fields 
    
        /// <summary>
        /// The value that Reset restores; the InitStatus setter also overwrites the current bit
        /// with it.
        /// </summary>
        private ConnectorStatus initStatus;
        /// <summary>
        /// The stored bit before output inversion. It persists across cycles and is what the hold
        /// cases keep.
        /// </summary>
        private ConnectorStatus lastStatus;

        /// <summary>
        /// Backing field, written through the FlipFlopType property so that the title stays in
        /// step.
        /// </summary>
        private FlipFlopType flipFlopType;
        #endregion
        #region Methods
        
        public override void Reset()
        {
            this.lastStatus = this.initStatus;
            this.Invalidate();
        }

        public FlipFlopNode(MainForm mainForm)
            : base(mainForm)
        {
            // Going through the property rather than the field also sets Title to "FF".
            this.FlipFlopType = FlipFlopType.FF;

            FillColor = Color.FromArgb(192, 192, 255);
            this.OutputConnector = new OutputConnector();
            this.OutputConnector.Location = new Point(50, 45);
            this.OutputConnector.ParentLogicNode = this;
            this.Controls.Add(this.OutputConnector);
            // Index 0 is S and index 1 is R. ProcessCycle, InvertSet, InvertReset and the config
            // mapping all rely on this order.
            this.InputConnectors = new InputConnector[2];
            this.InputConnectors[0] = new InputConnector();
            this.InputConnectors[0].Location = new Point(0, 25);
            this.InputConnectors[0].ParentLogicNode = this;
            this.InputConnectors[0].LineFactor = 0.5;
            this.InputConnectors[0].Title = "S";
            this.InputConnectors[1] = new InputConnector();
            this.InputConnectors[1].Location = new Point(0, 65);
            this.InputConnectors[1].ParentLogicNode = this;
            this.InputConnectors[1].LineFactor = 0.5;
            this.InputConnectors[1].Title = "R";
            this.Controls.Add(this.InputConnectors[0]);
            this.Controls.Add(this.InputConnectors[1]);
        }

        public override LogicNodeConfig ToConfig()
        {
            LogicNodeConfig config = base.ToConfig();

            config.Type = LogicNodeType.FlipFlop;
            config.InvertOutput = this.InvertOutput;
            config.InvertInput1 = this.InvertSet;
            config.InvertInput2 = this.InvertReset;
            config.InitStatus = this.InitStatus;
            config.FlipFlopType = this.FlipFlopType;

            return config;
        }

        public override void FromConfig(LogicNodeConfig config)
        {
            base.FromConfig(config);

            this.InvertOutput = config.InvertOutput;
            this.InvertSet = config.InvertInput1;
            this.InvertReset = config.InvertInput2;
            this.InitStatus = config.InitStatus;
            this.FlipFlopType = config.FlipFlopType;
        }

        /// <summary>
        /// Processes the node
        /// </summary>
        /// <returns>true if the node was already processed</returns>
        public override bool ProcessCycle()
        {
            // An unlinked input counts as Low (inactive). It used to count as High, so with only S
            // linked a High S met an active R and the output never set (FF) or reset (RS-FF).
            bool processed1 = false;
            bool processed2 = false;
            // Unlinked inputs keep these inactive values, and their inversion flags are not
            // applied to them.
            bool set = false;
            bool reset = false;

            // Step 1: Set
            InputConnector inputConnector = this.InputConnectors[0];
            if (inputConnector.LinkedConnector != null)
            {
                // An Undefined upstream value leaves processed1 false, which makes the whole cycle
                // return false without touching the output.
                if (inputConnector.LinkedConnector.Status != ConnectorStatus.Undefined)
                {
                    set = inputConnector.LinkedConnector.Status == ConnectorStatus.High;
                    // Status is the raw linked value, and InternalStatus is the inverted value
                    // that the logic uses.
                    inputConnector.Status = set ? ConnectorStatus.High : ConnectorStatus.Low;
                    if (this.InvertSet)
                        set = !set;
                    inputConnector.InternalStatus = set ? ConnectorStatus.High : ConnectorStatus.Low;

                    processed1 = true;
                }
            }
            else
                processed1 = true;

            // Step 2: Reset
            inputConnector = this.InputConnectors[1];
            if (inputConnector.LinkedConnector != null)
            {
                if (inputConnector.LinkedConnector.Status != ConnectorStatus.Undefined)
                {
                    reset = inputConnector.LinkedConnector.Status == ConnectorStatus.High;
                    inputConnector.Status = reset ? ConnectorStatus.High : ConnectorStatus.Low;
                    if (this.InvertReset)
                        reset = !reset;
                    inputConnector.InternalStatus = reset ? ConnectorStatus.High : ConnectorStatus.Low;

                    processed2 = true;
                }
            }
            else
                processed2 = true;

            // Step 3: Logic function
            if (processed1 && processed2)
            {
                // Starting from the stored bit gives the hold behaviour when neither input is
                // active, or when both are active with FlipFlopType FF.
                bool status = this.lastStatus == ConnectorStatus.High;
                // S alone gives High, R alone gives Low, and neither holds the bit. Example: with
                // both inputs linked, S High and R Low set the bit, and a later cycle with both
                // Low keeps it High.
                if (set && !reset)
                {
                    status = true;
                    this.lastStatus = ConnectorStatus.High;
                }
                else if (!set && reset)
                {
                    status = false;
                    this.lastStatus = ConnectorStatus.Low;
                }
                else if (set && reset)
                {
                    // When both inputs are active, FF keeps the previous bit, RSFF lets reset win
                    // (Low) and SRFF lets set win (High). Any other enum value matches no case and
                    // also holds.
                    switch (this.FlipFlopType)
                    {
                        case FlipFlopType.FF:
                            break;
                        case FlipFlopType.RSFF:
                            status = false;
                            this.lastStatus = ConnectorStatus.Low;
                            break;
                        case FlipFlopType.SRFF:
                            status = true;
                            this.lastStatus = ConnectorStatus.High;
                            break;
                    }
                }
            
                // InternalStatus is the bit before InvertOutput, and Status is what linked inputs
                // read.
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
        [Description("Inverts the output")]
        public bool InvertOutput
        {
            get { return this.OutputConnector.Invert; }
            set { this.OutputConnector.Invert = value;
                  this.Invalidate(); }
        }

        [Category("Logic node")]
        [Description("Inverts the set input")]
        public bool InvertSet
        {
            get { return this.InputConnectors[0].Invert; }
            set { this.InputConnectors[0].Invert = value;
            this.Invalidate(); }
        }
        
        [Category("Logic node")]
        [Description("Inverts the reset input")]
        public bool InvertReset
        {
            get { return this.InputConnectors[1].Invert; }
            set { this.InputConnectors[1].Invert = value;
            this.Invalidate(); }
        }
        
        [Category("Logic node")]
        [Description("The stored initial state")]
        public ConnectorStatus InitStatus
        {
            get { return this.initStatus; }
            set { this.initStatus = value;
            this.lastStatus = value; }
        }

        [Category("Logic node")]
        [Description("Specifies the flip-flop type")]
        public FlipFlopType FlipFlopType
        {
            get { return this.flipFlopType; }
            set
            {
                this.flipFlopType = value;
                // A value that is not listed leaves the title unchanged.
                switch (value)
                {
                    case FlipFlopType.FF:
                        this.Title = "FF";
                        break;
                    case FlipFlopType.RSFF:
                        this.Title = "RS-FF";
                        break;
                    case FlipFlopType.SRFF:
                        this.Title = "SR-FF";
                        break;
                }
            }
        }
        
        #endregion
    }
}
