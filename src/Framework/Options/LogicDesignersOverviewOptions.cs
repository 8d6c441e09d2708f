using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// This class contains the properties that the logic designers overview needs to save.
    /// </summary>
    [Serializable()]
    public class LogicDesignersOverviewOptions : CardParameter
    {
        /// <summary>
        /// Gets or sets indicator for simulation of input variables.
        /// </summary>
        /// <value><c>true</c> if input variables are simulated; otherwise, <c>false</c>.</value>
        public bool SimulateInputs { get; set; }
        /// <summary>
        /// Gets or sets indicator for start simulation of output variables.
        /// </summary>
        /// <value><c>true</c> if output variables are simulated; otherwise, <c>false</c>.</value>
        public bool SimulateOutputs { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="LogicDesignersOverviewOptions" /> class.
        /// </summary>
        public LogicDesignersOverviewOptions()
        {
            // Both simulation flags start off, so a new overview simulates neither inputs nor
            // outputs.
            DefaultName = "LogicDesignersOverview";
            CardName = "Logic designers overview";
            SimulateInputs = false;
            SimulateOutputs = false;
        }
    }
}
