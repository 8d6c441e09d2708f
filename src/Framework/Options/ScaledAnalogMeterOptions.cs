/*
 * Holds a scale factor and an Auto flag for one meter; the constructor sets Factor to 3, as its
 * DefaultValue states, and Auto starts false.
 */
using System.ComponentModel;

namespace LORREVEX.Framework.Options
{
    public class ScaledAnalogMeterOptions : CardParameter
    {
        [DefaultValue(3)]
        public int Factor
        {
            get;
            set;
        }

        [DefaultValue(false)]
        public bool Auto
        {
            get;
            set;
        }

        public ScaledAnalogMeterOptions()
        {
            Factor = 3;
        }
    }
}
