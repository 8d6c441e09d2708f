/*
 * Holds up to six optional limit ranges, one per pose coordinate, for X, Y, Z and the rotations
 * RX, RY and RZ. It checks whether a robot position array lies inside every range that is set.
 * Ranges are fixed at construction. The shorter constructors leave the rotation ranges null, which
 * turns those checks off.
 */
using System;

namespace LORREVEX.RoboticTransformations.DataTypes
{
    public class AllowedArea
    {
        public MinMaxRange XRange { get; }
        public MinMaxRange YRange { get; }
        public MinMaxRange ZRange { get; }
        public MinMaxRange RXRange { get; }
        public MinMaxRange RYRange { get; }
        public MinMaxRange RZRange { get; }

        public AllowedArea(MinMaxRange xRange, MinMaxRange yRange, MinMaxRange zRange, MinMaxRange rxRange, MinMaxRange ryRange, MinMaxRange rzRange)
        {
            XRange = xRange;
            YRange = yRange;
            ZRange = zRange;
            RXRange = rxRange;
            RYRange = ryRange;
            RZRange = rzRange;
        }

        /// <summary>
        /// Rotation ranges are null here, so IsRobotPositionInRange checks only X, Y and Z, though
        /// it still requires six values.
        /// </summary>
        public AllowedArea(MinMaxRange xRange, MinMaxRange yRange, MinMaxRange zRange) : this(xRange, yRange, zRange, null, null, null)
        {

        }

        public AllowedArea(double xMin, double xMax, double yMin, double yMax, double zMin, double zMax, double rxMin, double rxMax, double ryMin, double ryMax, double rzMin, double rzMax) :
            this(new MinMaxRange(xMin, xMax), new MinMaxRange(yMin, yMax), new MinMaxRange(zMin, zMax), new MinMaxRange(rxMin, rxMax), new MinMaxRange(ryMin, ryMax), new MinMaxRange(rzMin, rzMax))
        {

        }

        public AllowedArea(double xMin, double xMax, double yMin, double yMax, double zMin, double zMax) : this(new MinMaxRange(xMin, xMax), new MinMaxRange(yMin, yMax), new MinMaxRange(zMin, zMax))
        {

        }

        public bool IsRobotPositionInRange(double[] robotPosition)
        {
            // The array is indexed as X, Y, Z, RX, RY, RZ, so fewer than six values is an error
            // even when some ranges are null. Values past the sixth are ignored.
            if (robotPosition.Length < 6) throw new Exception("At least six coordinates were expected for the robot position in Allowed Area check.");

            // A null range means that axis is unconstrained. The first set range that rejects its
            // coordinate ends the check with false, and the later axes are not tested.
            if (XRange != null && !XRange.IsInRange(robotPosition[0])) return false;
            if (YRange != null && !YRange.IsInRange(robotPosition[1])) return false;
            if (ZRange != null && !ZRange.IsInRange(robotPosition[2])) return false;
            if (RXRange != null && !RXRange.IsInRange(robotPosition[3])) return false;
            if (RYRange != null && !RYRange.IsInRange(robotPosition[4])) return false;
            if (RZRange != null && !RZRange.IsInRange(robotPosition[5])) return false;

            return true;
        }


    }
}
