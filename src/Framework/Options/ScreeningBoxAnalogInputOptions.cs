/*
 * Adds no members to InOutCardOptions; the empty constructor keeps every inherited default.
 */
namespace LORREVEX.Framework.Options
{
    public class ScreeningBoxAnalogInputOptions : InOutCardOptions
    {
        #region Constructors
        public ScreeningBoxAnalogInputOptions()
        {
        }
        #endregion
    }
}
