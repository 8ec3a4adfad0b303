using System;
using System.Diagnostics;

namespace Velneto.RISr2.Logging
{
    /// <summary>
    /// Writes numbered log entries to the trace listeners.
    /// </summary>
    public static class Logger
    {
        public static void Log(int aLogId)
        {
            Log(aLogId, String.Empty);
        }

        public static void Log(int aLogId, string aText)
        {
            Trace.WriteLine(aLogId + ": " + aText);
        }
    }
}
