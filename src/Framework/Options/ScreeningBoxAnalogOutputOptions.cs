/*
 * Adds no members to InOutCardOptions; the empty constructor keeps every inherited default.
 */
namespace LORREVEX.Framework.Options
{
    public class ScreeningBoxAnalogOutputOptions : InOutCardOptions
    {
        #region Constructors
        public ScreeningBoxAnalogOutputOptions()
        {
        }
        #endregion
    }
}
