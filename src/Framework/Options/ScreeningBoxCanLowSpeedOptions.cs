
/*
 * Extends LineOptions with RowsCount, a double that the constructor sets to 2.
 */
namespace LORREVEX.Framework.Options
{
    public class ScreeningBoxCanLowSpeedOptions : LineOptions
    {
        public double RowsCount { get; set; }

        public ScreeningBoxCanLowSpeedOptions()
        {
            RowsCount = 2;
        }
    }
}
