/*
 * Adds no members to InOutCardOptions; the empty constructor keeps every inherited default.
 */
namespace LORREVEX.Framework.Options
{
    public class ScreeningBoxTempSensorOptions : InOutCardOptions
    {
        #region Constructors
        public ScreeningBoxTempSensorOptions()
        {
        }
        #endregion
    }
}
