/*
 * Holds a single power supply setting, Frequency, which the constructor sets to 450.0, the value
 * in its DefaultValue attribute.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Options
{
    public class PowerSupplySettingsOptions : CardParameter
    {
        #region Constructors
        public PowerSupplySettingsOptions()
        {
            Frequency = 450.0;
        }
        #endregion
        #region Properties
        [DefaultValue(450)]
        public double Frequency
        {
            get;
            set;
        }
        #endregion
    }
}
