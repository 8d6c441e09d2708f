/*
 * Provides a constant High source. It has no inputs, and every ProcessCycle call writes High to
 * both the internal and the visible status of its single output and returns true. It offers no
 * inversion option, and it leaves FromConfig to the base class.
 */
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// Implements a High node
    /// </summary>
    public class HighNode : LogicNode
    {
        public override LogicNodeConfig ToConfig()
        {
            LogicNodeConfig config = base.ToConfig();

            config.Type = LogicNodeType.High;

            return config;
        }

        /// <summary>
        /// Processes the node
        /// </summary>
        /// <returns>true if the node was already processed</returns>
        public override bool ProcessCycle()
        {
            this.OutputConnector.InternalStatus = ConnectorStatus.High;
            this.OutputConnector.Status = ConnectorStatus.High;

            if (this.ShowStatus)
                this.Invalidate();

            return true;
        }

        public HighNode(MainForm mainForm)
            : base(mainForm)
        {
            Title = "High";

            FillColor = Color.FromArgb(224, 224, 224);
            this.OutputConnector = new OutputConnector();
            this.OutputConnector.Location = new Point(50, 45);
            this.OutputConnector.ParentLogicNode = this;
            // Setting High at construction lets linked nodes read High even before the first
            // cycle.
            this.OutputConnector.Status = ConnectorStatus.High;
            this.Controls.Add(this.OutputConnector);
        }
    }
}
