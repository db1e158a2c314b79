/*
 * Holds one placement slot of a pattern: a location vector, an orientation vector, a RotPosZ value
 * and an Order used for sorting. ToString and the string constructor convert to and from the text
 * kept in the pattern's Positions property, which is seven space-separated invariant-culture
 * numbers ended by a semicolon. Order is not part of that text, so positions parsed from it carry
 * Order 0.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Globalization;
using System.Linq;

namespace PickMasterSimulation.Modeling
{
    public class PatternPosition : IComparable
    {
        #region Definitions

        /// <summary>
        /// Ends each position; PMPattern splits the whole property string on it before each piece
        /// reaches the string constructor.
        /// </summary>
        internal const string PositionSeparator = ";";
        private const string ElementSeparator = " ";

        #endregion

        #region Constructors

        public PatternPosition()
        {
        }

        public PatternPosition(Vector3 location, Vector3 orientation, double rotPosZ, int order)
        {
            Location = location;
            Orientation = orientation;
            RotPosZ = rotPosZ;
            Order = order;
        }


        /// <summary>
        /// Construct PatternPosition from position string.
        /// </summary>
        /// <param name="positionString">As specified in definition of Properties/Positions of PMPattern.</param>
        internal PatternPosition(string positionString)
        {
            var invariantCulture = CultureInfo.InvariantCulture;
            NumberStyles floatFmt = NumberStyles.Float;

            int c = 0;
            // Split keeps empty entries, so a doubled space leaves an empty element and
            // double.Parse throws. Fewer than seven elements throw IndexOutOfRangeException, and
            // any extra elements are ignored.
            string[] elements = positionString.Split(ElementSeparator.ToCharArray());
            this.Location =
                new Vector3(double.Parse(elements[c++], floatFmt, invariantCulture),
                            double.Parse(elements[c++], floatFmt, invariantCulture),
                            double.Parse(elements[c++], floatFmt, invariantCulture));
            this.Orientation =
                new Vector3(double.Parse(elements[c++], floatFmt, invariantCulture),
                            double.Parse(elements[c++], floatFmt, invariantCulture),
                            double.Parse(elements[c++], floatFmt, invariantCulture));
            this.RotPosZ = double.Parse(elements[c++], floatFmt, invariantCulture);
        }

        /// <summary>
        /// Copy-constructor.
        /// </summary>
        /// <param name="position">Instance to copy.</param>
        public PatternPosition(PatternPosition position)
            : this(position.Location, position.Orientation, position.RotPosZ, position.Order)
        {
        }
        #endregion

        #region Properties
        public Vector3 Location { get; set; }

        public Vector3 Orientation { get; set; }

        public double RotPosZ { get; set; }

        public int Order { get; set; }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // Location (1,2,3), Orientation (0,0,90) and RotPosZ 0.5 give "1 2 3 0 0 90 0.5;". The
            // invariant culture keeps '.' as the decimal point, so the string constructor can read
            // the text back on any machine.
            return string.Format(CultureInfo.InvariantCulture,
                "{0}{1}{2}{1}{3}{1}{4}{1}{5}{1}{6}{1}{7}{8}",
                Location.x, ElementSeparator,
                Location.y, Location.z,
                Orientation.x, Orientation.y, Orientation.z,
                RotPosZ,
                PositionSeparator);
        }

        #region IComparable Members

        /// <summary>
        /// Implementation of Compareable interface for being able to sort using System.Array.Sort().
        /// May be used to sort positions in order of the Order instance property.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // Any object that is not a PatternPosition makes the cast throw, and a null argument
            // fails when Order is read. Equal Order values return 0, and since Array.Sort is not
            // stable, tied positions come out in no fixed order.
            PatternPosition p = (PatternPosition)obj;
            if (this.Order < p.Order)
                return -1;
            else if (this.Order > p.Order)
                return 1;
            // if equal order then None is 0.
            return 0;
        }

        #endregion

        #endregion
    }
}
