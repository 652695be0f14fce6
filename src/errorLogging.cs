/*
 * Appends each exception as a line to the given file, prefixed with the current local time.
 */
using System;
using System.IO;

namespace PKHunter
{
    class errorLogging
    {

        internal static void LogError(string logFile, Exception ex)
        {
            File.AppendAllText( logFile, DateTime.Now + " " + ex + Environment.NewLine );
        }
    }
}
