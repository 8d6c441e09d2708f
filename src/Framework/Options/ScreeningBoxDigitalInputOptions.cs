/*
 * Extends InOutCardOptions with TriggerLevel, a double that the constructor sets to 2.5 for every
 * new instance.
 */
namespace LORREVEX.Framework.Options
{
    public class ScreeningBoxDigitalInputOptions : InOutCardOptions
    {
        #region Properties
        public double TriggerLevel { get; set; }
        #endregion
        #region Constructors
        public ScreeningBoxDigitalInputOptions()
        {
            TriggerLevel = 2.5;
        }
        #endregion
    }
}
