using System.ComponentModel;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// Settings for power-supply measurement with a voltmeter and a current meter.
    /// </summary>
    public class PowerSupplyMeasurementOptions : CardParameter
    {
        public PowerSupplyMeasurementOptions()
        {
            // The constructor values must match the DefaultValue attributes below (false, 0.03,
            // true). Otherwise values left out of the XML load differently from a new object.
            AutoRead = false;
            Shunt = 0.03;
            // Both meters are created with their own default factor of 3.
            VoltmeterOptions = new ScaledAnalogMeterOptions();
            CurrentmeterOptions = new ScaledAnalogMeterOptions();
            AutoUpdateOnStartup = true;
        }

        #region Properties
        public ScaledAnalogMeterOptions VoltmeterOptions
        {
            get;
            set;
        }

        public ScaledAnalogMeterOptions CurrentmeterOptions
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the automatic read.
        /// </summary>
        /// <value>
        /// The automatic read.
        /// </value>
        [DefaultValue(false)]
        public bool AutoRead
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the shunt.
        /// </summary>
        /// <value>
        /// The shunt.
        /// </value>
        [DefaultValue(0.03)]
        public double Shunt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic update on startup].
        /// </summary>
        /// <value>
        /// <c>true</c> if [automatic update on startup]; otherwise, <c>false</c>.
        /// </value>
        [DefaultValue(true)]
        public bool AutoUpdateOnStartup
        {
            get;
            set;
        }

        #endregion
    }
}
