/*
 * Stores a named six-value pose (X, Y, Z, RX, RY, RZ) as a raw array and as separate properties.
 * It compares two poses coordinate by coordinate within a tolerance.
 */
using System;

namespace LORREVEX.RoboticTransformations.DataTypes
{
    public class NamedOffset
    {
        public string Name { get; protected set; }
        public double[] Values { get; protected set; }
        public double X { get; protected set; }
        public double Y { get; protected set; }
        public double Z { get; protected set; }
        public double RX { get; protected set; }
        public double RY { get; protected set; }
        public double RZ { get; protected set; }

        public Point3D GetPosition { get => new Point3D(new double[] { X, Y, Z }); }

        public Point3D GetRotation => new Point3D(new double[] { RX, RY, RZ });

        /// <summary>
        /// Leaves Name and Values unset, so a derived class must assign Values and then call
        /// setGlobalVariables.
        /// </summary>
        public NamedOffset()
        {
        }

        public NamedOffset(string name, double[] values)
        {
            Name = name;
            Values = values;

            if (!(Values.Length == 6)) throw new ArgumentException("Named position: Six values were expected!");

            setGlobalVariables();
        }

        /// <summary>
        /// Copies the first six entries of Values into the properties. Values must already hold at
        /// least six elements.
        /// </summary>
        protected void setGlobalVariables()
        {
            X = Values[0];
            Y = Values[1];
            Z = Values[2];
            RX = Values[3];
            RY = Values[4];
            RZ = Values[5];
        }

        /// <summary>
        /// Each coordinate must differ by strictly less than epsilon. Name and the Values array
        /// itself are not compared, so differently named offsets can be equal.
        /// </summary>
        public virtual bool PositionEquals(NamedOffset no, double epsilon = 0.000001)
        {
            return Math.Abs(no.X - X) < epsilon && Math.Abs(no.Y - Y) < epsilon && Math.Abs(no.Z - Z) < epsilon && Math.Abs(no.RX - RX) < epsilon && Math.Abs(no.RY - RY) < epsilon && Math.Abs(no.RZ - RZ) < epsilon;
        }
    }
}
