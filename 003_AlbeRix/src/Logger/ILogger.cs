using System;

namespace AlbeRix.Logger
{
    /// <summary>
    /// Diese Schnittstelle stellt die nutzbaren Methoden des Loggers dar
    /// </summary>
    internal interface ILogger
    {
        /// <summary>
        /// With PrintToConsole false, the message is written to the log file only.
        /// </summary>
        void LogMessage(string Message, bool PrintToConsole = true, ELogMessageType logType = ELogMessageType.Info);
        void LogException(Exception Exception);
    }
}
