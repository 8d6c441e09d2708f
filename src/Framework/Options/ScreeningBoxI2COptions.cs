
/*
 * Extends LineOptions with RowsCount, a double the constructor sets to 2.
 */
namespace LORREVEX.Framework.Options
{
    public class ScreeningBoxI2COptions : LineOptions
    {
        public double RowsCount { get; set; }

        public ScreeningBoxI2COptions()
        {
            RowsCount = 2;
        }
    }
}
