// Stand-in of the simulation host's API: quantities and their display units.
namespace ABB.Robotics.RobotStudio
{
    using System;

    public enum BuiltinQuantity
    {
        Angle
    }

    /// <summary>A display unit: a factor from the SI value.</summary>
    public class MeasuringUnit
    {
        private readonly double factor;

        internal MeasuringUnit(double factor)
        {
            this.factor = factor;
        }

        public double ConvertFromSI(double value)
        {
            return value * factor;
        }
    }

    public class Quantity
    {
        private Quantity(params MeasuringUnit[] units)
        {
            MeasuringUnits = units;
        }

        /// <summary>The units, the preferred one first.</summary>
        public MeasuringUnit[] MeasuringUnits { get; private set; }

        /// <summary>Angle: SI radians, shown in degrees first, then radians.</summary>
        public static Quantity GetBuiltinQuantity(BuiltinQuantity quantity)
        {
            return new Quantity(new MeasuringUnit(180.0 / Math.PI), new MeasuringUnit(1.0));
        }
    }
}
