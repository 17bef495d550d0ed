// Replaces part of the outside library SharedUtils that the program was built against: a small
// working replacement written from the program's calls.
using System;
using System.Diagnostics;

namespace SharedUtils
{
    public static class Logger
    {
        public enum EventLogEntryType { Error, Warning, Information }

        /// <summary>Writes the message to the trace listeners; writeToConsole also prints it to stderr.</summary>
        public static void Log(string message, EventLogEntryType type, bool writeToConsole)
        {
            string line = DateTime.Now.ToString("s") + " " + type + ": " + message;
            Trace.WriteLine(line);
            if (writeToConsole) Console.Error.WriteLine(line);
        }
    }
}
