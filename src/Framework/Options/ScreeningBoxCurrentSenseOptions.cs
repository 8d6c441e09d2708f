/*
 * Adds no members to InOutCardOptions; the empty constructor keeps every inherited default.
 */
namespace LORREVEX.Framework.Options
{
    public class ScreeningBoxCurrentSenseOptions : InOutCardOptions
    {
        #region Constructors
        public ScreeningBoxCurrentSenseOptions()
        {
        }
        #endregion
    }
}
