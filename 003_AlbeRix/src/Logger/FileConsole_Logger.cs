using System;
using System.IO;
using System.Threading;

namespace AlbeRix.Logger
{
    /// <summary>
    /// Diese Klasse stellt den FileLogger bereit
    /// </summary>
    public class FileConsole_Logger : ILogger
    {
        /// <summary>
        /// Steht für den FilePfad
        /// </summary>
        private string FilePath { get; }

        /// <summary>
        /// Dieser Konstruktor legt den Pfad der Logdatei fest
        /// </summary>
        public FileConsole_Logger(string FilePath)
        {
            this.FilePath = FilePath;
        }

        /// <summary>
        /// Reader-Writer-Sperre für alle Instanzen
        /// </summary>
        private static ReaderWriterLockSlim rwl = new ReaderWriterLockSlim();

        /// <summary>
        /// Diese Funktion loggt eine einfache Meldung
        /// </summary>
        public void LogMessage(string Message, bool PrintToConsole = true,
            ELogMessageType MessageType = ELogMessageType.Info)
        {
            // Reader-Writer-Sperre nutzen, damit nicht gleichzeitig in die Datei geschrieben wird!
            rwl.EnterWriteLock();
            // Any console or file failure is swallowed here, so the caller continues and the
            // message is lost.
            try
            {
                if (PrintToConsole)
                    Console.WriteLine(Message);

                // UTC time in the current culture's short date and time pattern.
                var FormattedMessage = $"[{DateTime.UtcNow.ToString("g")}]  {Message}";


                // Reopened in append mode for every message and created if missing. The lock is
                // static, so writes from all instances in the process are serialized, even to
                // different files.
                using (var sw = new StreamWriter(FilePath, true))
                {
                    sw.WriteLine(FormattedMessage);
                }
            }
            catch
            {
                /* Ignorieren */
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        /// <summary>
        /// Diese Funktion loggt eine Exception auf
        /// </summary>
        public void LogException(Exception Exception)
        {
            // Only the top message reaches the console; the stack trace and the chain of inner
            // exceptions go to the file only.
            Exception currentException = Exception;
            LogMessage(currentException.Message, true, ELogMessageType.Error);
            LogMessage("Exception: " + currentException.StackTrace, false, ELogMessageType.Error);

            do
            {
                LogMessage($"{currentException.GetType()}: {currentException.Message}", false, ELogMessageType.Error);
                currentException = currentException.InnerException;
            } while (currentException != null);
        }
    }
}
