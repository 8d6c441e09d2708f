
/*
 * Extends LineOptions with RowsCount, a double the constructor sets to 2.
 */
namespace LORREVEX.Framework.Options
{
    public class ScreeningBoxLinOptions : LineOptions
    {
        public double RowsCount { get; set; }

        public ScreeningBoxLinOptions()
        {
            RowsCount = 2;
        }
    }
}
