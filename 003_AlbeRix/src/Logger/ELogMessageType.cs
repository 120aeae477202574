namespace AlbeRix.Logger
{
    /// <summary>
    /// Diese Enumeration stellt die MessageType für jeden Meldungstyp dar
    /// </summary>
    public enum ELogMessageType
    {
        /// <summary>
        /// Severity passed with each message; Info when none is given.
        /// </summary>
        Info,
        Warning,
        Error
    }
}
