// Stand-in for the host's DortaTro.Interfaces.Logger interface assembly (not part of this project).
using System;

namespace DortaTro.Interfaces.Logger
{
    public enum LoggingLevel { Off, Error, Warning, Information, Debug }

    /// <summary>The host's log.</summary>
    public interface ILogger
    {
        LoggingLevel LoggingLevel { get; }
        void Information(string component, string message);
        void Warning(string component, string message);
        void Error(string component, string message);
        void Debug(string component, string message);
        void WriteLog(LoggingLevel level, string component, string message, Exception exception);
    }
}
