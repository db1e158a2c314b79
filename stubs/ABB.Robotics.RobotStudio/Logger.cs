// Stand-in of the simulation host's API: its message log, which here prints one line per message.
namespace ABB.Robotics.RobotStudio
{
    using System;

    public enum LogMessageSeverity
    {
        Information,
        Warning,
        Error
    }

    public class LogMessage
    {
        public LogMessage(string text, string category)
            : this(text, category, LogMessageSeverity.Information)
        {
        }

        public LogMessage(string text, string category, LogMessageSeverity severity)
        {
            Text = text;
            Category = category;
            Severity = severity;
        }

        public string Text { get; private set; }

        public string Category { get; private set; }

        public LogMessageSeverity Severity { get; private set; }
    }

    public static class Logger
    {
        /// <summary>Prints "Severity [Category] Text" on one line to standard output.</summary>
        public static void AddMessage(LogMessage message)
        {
            Console.Out.WriteLine("{0} [{1}] {2}", message.Severity, message.Category, message.Text);
        }
    }
}
