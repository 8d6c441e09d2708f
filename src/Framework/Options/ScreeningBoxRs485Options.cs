
/*
 * Extends LineOptions with RowsCount, a double the constructor sets to 2.
 */
namespace LORREVEX.Framework.Options
{
    public class ScreeningBoxRs485Options : LineOptions
    {
        public double RowsCount { get; set; }

        public ScreeningBoxRs485Options()
        {
            RowsCount = 2;
        }
    }
}
