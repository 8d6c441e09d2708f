/*
 * Adds no members to InOutCardOptions; construction keeps inherited defaults.
 */
namespace LORREVEX.Framework.Options
{
    public class SerIOTriggerOptions : InOutCardOptions
    {
        #region Constructors
        public SerIOTriggerOptions()
        {
        }
        #endregion
    }
}
