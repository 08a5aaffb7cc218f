/*
 * Routes log messages through one static ILogger set by Initialize and tags each message with the
 * component name given there. The logger and name are static, so every caller shares them, and a
 * later Initialize replaces both. Until a non-null logger is set, every method does nothing and
 * LoggingLevel reports Off.
 */
using System;
using DortaTro.Interfaces.Logger;

namespace Dortatro.Scope.Common.Library
{
    public class Logging
    {
        #region Private Definitions

        private static DortaTro.Interfaces.Logger.ILogger m_loggingService;
        private static string m_componentName;

        #endregion

        #region Public Methods

        public static void Initialize(DortaTro.Interfaces.Logger.ILogger logger, string componentName)
        {
            m_loggingService = logger;
            m_componentName = componentName;
        }
        public static LoggingLevel LoggingLevel
        {
            get
            {
                if (m_loggingService == null)
                {
                    return LoggingLevel.Off;
                }
                else
                {
                    return m_loggingService.LoggingLevel;
                }
            }
        }        

        public static void Information(string message)
        {
            if (m_loggingService != null)
            {
                m_loggingService.Information(m_componentName, message);
            }
        }

        public static void Warning(string message)
        {
            if (m_loggingService != null)
            {
                m_loggingService.Warning(m_componentName, message);
            }
        }

        public static void Error(string message, System.Exception exception)
        {
            if (m_loggingService != null)
            {
                // Appends the exception's message and stack trace directly to the text with no
                // separator before logging. A null exception throws here, but only when a logger
                // is set.
                message = message + exception.Message + exception.StackTrace;
                m_loggingService.Error(m_componentName, message);
            }
        }

        public static void Error(string message)
        {
            if (m_loggingService != null)
            {
                m_loggingService.Error(m_componentName, message);
            }
        }

        public static void Debug(string message)
        {
            if (m_loggingService != null)
            {
                m_loggingService.Debug(m_componentName, message);
            }
        }

        public static void WriteLog(LoggingLevel level, string message, System.Exception exception)
        {
            if (m_loggingService != null)
            {
                // Unlike Error, this passes the exception object itself to the logger, together
                // with the chosen level.
                m_loggingService.WriteLog(level, m_componentName, message, exception);
            }
        }

        #endregion
    }
}
