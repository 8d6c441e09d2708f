using System;
using System.IO;
using System.Reflection;
using System.Text;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Logger
{
    /// <summary>
    /// One accepted log message, as LogEvent hands it on.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(DateTime time, string source, LogLevel logLevel, string message)
        {
            Time = time;
            Source = source;
            LogLevel = logLevel;
            Message = message;
        }

        public DateTime Time { get; }

        public string Source { get; }

        public LogLevel LogLevel { get; }

        public string Message { get; }
    }

    /// <summary>
    /// The program's log. Messages below LogLevel are dropped; the others go to the LogMonitor
    /// window, to LogEvent and, with LoggerOptions.LogToFile, to the file LogPath\FileName.log.
    /// Log may be called from any thread.
    /// </summary>
    public class Logger
    {
        private readonly LoggerOptions options;
        private readonly object fileLock = new object();

        public Logger(LoggerOptions loggerOptions, string monitorName)
        {
            options = loggerOptions;
            LogLevel = loggerOptions.LogLevel;
            TraceLevel = loggerOptions.TraceLevel;
            LogPath = string.Empty;
            FileName = monitorName;
            LogMonitor = new LogMonitor(monitorName);
        }

        public event EventHandler<LogEventArgs> LogEvent;

        public string LogPath { get; set; }

        /// <summary>
        /// Name of the log file without its extension ".log".
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Lowest level that is logged.
        /// </summary>
        public LogLevel LogLevel { get; set; }

        /// <summary>
        /// Lowest level of device messages the trace window shows (see Trace.LogMessage).
        /// </summary>
        public TraceLevel TraceLevel { get; set; }

        public LogMonitor LogMonitor { get; }

        /// <summary>
        /// Virtual interface calls are traced while LogLevel is Trace or lower.
        /// </summary>
        public bool TraceVirtualInterface()
        {
            return LogLevel <= LogLevel.Trace;
        }

        public void Log(string source, LogLevel logLevel, string message)
        {
            if (logLevel < LogLevel)
            {
                return;
            }
            var time = DateTime.Now;
            LogMonitor.AddLine(time, source, logLevel, message);
            if (options.LogToFile)
            {
                WriteToFile(time.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + logLevel + "\t" + source + "\t" + message + Environment.NewLine);
            }
            LogEvent?.Invoke(this, new LogEventArgs(time, source, logLevel, message));
        }

        /// <summary>
        /// Logs the exception's message, followed by those of its inner exceptions.
        /// </summary>
        public void Log(string source, LogLevel logLevel, Exception exception)
        {
            var message = new StringBuilder();
            for (var ex = RemoveTargetInvocationException(exception); ex != null; ex = ex.InnerException)
            {
                message.Append(message.Length > 0 ? " > " : string.Empty).Append(ex.Message);
            }
            Log(source, logLevel, message.ToString());
        }

        /// <summary>
        /// The first exception below the TargetInvocationExceptions that reflection calls wrap
        /// around it.
        /// </summary>
        public static Exception RemoveTargetInvocationException(Exception exception)
        {
            while (exception is TargetInvocationException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            return exception;
        }

        /// <summary>
        /// Type, message and stack trace of the exception and of up to depth inner exceptions
        /// (all of them for a negative depth).
        /// </summary>
        public static string GetExceptionStackTrace(Exception exception, int depth = -1)
        {
            var text = new StringBuilder();
            for (var ex = exception; ex != null; ex = depth-- == 0 ? null : ex.InnerException)
            {
                text.AppendLine(ex.GetType() + ": " + ex.Message);
                if (ex.StackTrace != null)
                {
                    text.AppendLine(ex.StackTrace);
                }
            }
            return text.ToString();
        }

        private void WriteToFile(string line)
        {
            lock (fileLock)
            {
                try
                {
                    if (LogPath != string.Empty)
                    {
                        Directory.CreateDirectory(LogPath);
                    }
                    File.AppendAllText(Path.Combine(LogPath, FileName + ".log"), line);
                }
                catch (IOException)
                {
                    // A log file that cannot be written must not stop the program; the monitor
                    // still shows the message.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
