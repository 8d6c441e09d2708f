/*
 * Adds no members to InOutCardOptions; construction keeps inherited defaults.
 */
namespace LORREVEX.Framework.Options
{
    public class DigitalIOOptions : InOutCardOptions
    {
        #region Constructors
        public DigitalIOOptions()
        {
        }
        #endregion
    }
}
