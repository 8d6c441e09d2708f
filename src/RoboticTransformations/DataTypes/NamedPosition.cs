/*
 * Extends the six-value offset with a seventh value, Figure. The equality check also compares that
 * value.
 */
using System;
using System.Collections.Generic;

namespace LORREVEX.RoboticTransformations.DataTypes
{
    public class NamedPosition : NamedOffset
    {
        public NamedPosition(string name, double[] values)
        {
            Name = name;
            Values = values;

            // A six-value pose is padded with a Figure of 0. For example, {1,2,3,4,5,6} becomes
            // {1,2,3,4,5,6,0}. Any length other than six or seven is rejected below.
            if (Values.Length == 6)
            {
                List<double> list = new List<double>();
                foreach (double value in Values)
                {
                    list.Add(value);
                }

                list.Add(0);
                Values = list.ToArray();
            }

            if (!(Values.Length == 7))
            {
                throw new ArgumentException("Named position: Seven values were expected!");
            }

            setGlobalVariables();

            Figure = Values[6];
        }

        public double Figure { get; }

        /// <summary>
        /// This overload is chosen only when the argument is typed as NamedPosition. It adds a
        /// Figure comparison to the base coordinate check, using the same fixed tolerance.
        /// </summary>
        public virtual bool PositionEquals(NamedPosition np)
        {
            double epsilon = 0.000001;
            return PositionEquals(np, epsilon) && Math.Abs(np.Figure - Figure) < epsilon;
        }
    }
}
