using System;

namespace LORREVEX.RoboticTransformations.DataTypes
{
    /// <summary>
    /// Three coordinates taken from the first three values of an array.
    /// </summary>
    public class Point3D
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Point3D(double[] values)
        {
            if (values.Length < 3) throw new ArgumentException("Point3D: Three values were expected!");

            X = values[0];
            Y = values[1];
            Z = values[2];
        }
    }
}
