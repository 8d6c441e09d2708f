
/*
 * Extends LineOptions with RowsCount, a double the constructor sets to 2.
 */
namespace LORREVEX.Framework.Options
{
    public class ScreeningBoxRs232DutOptions : LineOptions
    {
        public double RowsCount { get; set; }

        public ScreeningBoxRs232DutOptions()
        {
            RowsCount = 2;
        }
    }
}
