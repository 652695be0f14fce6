using System;

namespace PKHunter
{
    class errorLogging
    {

        internal static void LogError(string logFile, Exception ex)
        {
            
        }
    }
}
