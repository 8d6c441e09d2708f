/*
 * Adds no members to InOutCardOptions; the empty constructor keeps every inherited default.
 */
namespace LORREVEX.Framework.Options
{
    public class ScreeningBoxAudioInputOptions : InOutCardOptions
    {
        #region Constructors
        public ScreeningBoxAudioInputOptions()
        {
        }
        #endregion
    }
}
