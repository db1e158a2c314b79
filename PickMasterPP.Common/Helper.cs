namespace PickMasterPP.Common
{
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;
    using ABB.Robotics.RobotStudio;

    /// <summary>
    /// Small shared helpers: the wait cursor, angle conversions, value comparison and logging.
    /// </summary>
    public static class Helper
    {
        /// <summary>Tolerance under which two values count as equal.</summary>
        public const double Tolerance = 1e-6;

        public static void SetWaitCursor()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public static void SetDefaultCursor()
        {
            Cursor.Current = Cursors.Default;
        }

        public static double ConvertFromAngleToRad(double angle)
        {
            return angle * Math.PI / 180.0;
        }

        public static double ConvertFromRadToAngle(double rad)
        {
            return rad * 180.0 / Math.PI;
        }

        public static bool EqualValues(double a, double b)
        {
            return Math.Abs(a - b) < Tolerance;
        }

        public static void OutputLogDebug(string message)
        {
            Debug.WriteLine(message);
        }

        /// <summary>Writes the message to the simulation host's log.</summary>
        public static void OutputLog(string message, LogMessageSeverity severity)
        {
            Logger.AddMessage(new LogMessage(message, "PickMaster", severity));
        }
    }
}
