/*
 * Adds no members to InOutCardOptions; construction keeps inherited defaults.
 */
namespace LORREVEX.Framework.Options
{
    public class SerIOCounterOptions : InOutCardOptions
    {
        #region Constructors
        public SerIOCounterOptions()
        {
        }
        #endregion
    }
}
