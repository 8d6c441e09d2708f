namespace LORREVEX.RoboticTransformations.DataTypes
{
    /// <summary>
    /// Closed range of one axis: a value equal to Min or Max is in range.
    /// </summary>
    public class MinMaxRange
    {
        public double Min { get; }
        public double Max { get; }

        public MinMaxRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public bool IsInRange(double value)
        {
            return value >= Min && value <= Max;
        }
    }
}
