using System;
using System.IO;

namespace InstallServices
{
    /// <summary>
    /// Appends one line, the time and the message, to log.txt beside the program.
    /// </summary>
    class LogWriter
    {
        public LogWriter(string message)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"), DateTime.Now + " " + message + Environment.NewLine);
        }
    }
}
