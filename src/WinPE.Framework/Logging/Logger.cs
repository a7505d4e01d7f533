/*
 * Wraps one NLog logger behind a lazily created shared instance. It offers formatted info, warning
 * and error logging plus detailed exception logging. In the text methods, formatting failures are
 * logged as errors instead of being thrown to the caller.
 */
using System;
using System.Diagnostics;
using System.Text;
using NLog;

namespace WinPE.Framework.Logging
{
    public sealed class Logger
    {
        #region instance variables

        private static Logger m_Instance;

        #endregion

        #region Methods

        public static Logger Instance()
        {
            // Created on the first call and reused afterward.
            return m_Instance ?? (m_Instance = new Logger());
        }

        private Logger()
        {
            MyLogger = LogManager.GetCurrentClassLogger();
        }

        private NLog.Logger MyLogger { get; set; }

        /// <summary>
        /// Walks the inner-exception chain from the outermost exception down, writing each
        /// non-empty message on its own line. A null exception yields an empty string.
        /// </summary>
        public static string CollectExceptionMessages(Exception xiException)
        {
            var exceptionMessages = new StringBuilder();     

            for (var innerException = xiException; innerException != null; innerException = innerException.InnerException)
            {
                if (!string.IsNullOrEmpty(innerException.Message))
                {
                    exceptionMessages.Append(innerException.Message + Environment.NewLine);
                }
            }

            return exceptionMessages.ToString();
        }

        /// <summary>
        /// Logs at error level the arguments one per line, then the message chain, then one line
        /// per stack frame shaped as [file(method:line)]. File or method text is empty when
        /// unavailable, and the line is 0 when no symbols exist. Returns that text, or returns an
        /// empty string and logs nothing when the exception is null.
        /// </summary>
        public string LogException(Exception xiException, params object[] xiArguments)
        {
            var message = string.Empty;

            if (xiException != null)
            {
                var logBuilder = new StringBuilder();

                foreach (var argument in xiArguments)
                {
                    logBuilder.Append(argument);
                    logBuilder.Append(Environment.NewLine);
                }

                logBuilder.AppendLine(CollectExceptionMessages(xiException));

                var stackTrace = new StackTrace(xiException, true);
                var frames = stackTrace.GetFrames();
            
                if (frames != null)
                {
                    foreach (var frame in frames)
                    {
                        logBuilder.AppendFormat("[{0}({1}:{2})]{3}", !string.IsNullOrEmpty(frame.GetFileName()) ? frame.GetFileName() : string.Empty,
                            frame.GetMethod() != null ? frame.GetMethod().ToString() : string.Empty, frame.GetFileLineNumber(), Environment.NewLine);
                    }
                }

                MyLogger.Error(message = logBuilder.ToString());
            }

            return message;
        }

        public void LogTrace(string xiText, params object[] xiArguments)
        {
            try
            {
                // Trace text is logged at Info level. If the arguments do not fit the format, the
                // format exception's message is logged as an error instead.
                MyLogger.Info(string.Format(xiText, xiArguments));
            }
            catch (Exception e)
            {
                MyLogger.Error(CollectExceptionMessages(e));
            }
        }

        public void LogWarning(string xiText, params object[] xiArguments)
        {
            try
            {
                MyLogger.Warn(string.Format(xiText, xiArguments));
            }
            catch (Exception e)
            {
                MyLogger.Error(CollectExceptionMessages(e));
            }
        }

        public void LogError(string xiText, params object[] xiArguments)
        {
            try
            {
                MyLogger.Error(string.Format(xiText, xiArguments));
            }
            catch (Exception e)
            {
                MyLogger.Error(CollectExceptionMessages(e));
            }

        }

        #endregion
    }
}
