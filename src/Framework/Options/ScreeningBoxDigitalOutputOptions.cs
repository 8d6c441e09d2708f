/*
 * Adds no members to InOutCardOptions; the empty constructor keeps every inherited default.
 */
namespace LORREVEX.Framework.Options
{
    public class ScreeningBoxDigitalOutputOptions : InOutCardOptions
    {
        #region Constructors
        public ScreeningBoxDigitalOutputOptions()
        {
        }
        #endregion
    }
}
