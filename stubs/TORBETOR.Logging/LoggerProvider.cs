// Stand-in for TORBETOR.Logging.NLog (not to be had here): loggers that hand on to NLog.
using System;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace TORBETOR.Logging.NLog
{
    public class LoggerProvider : ILoggerProvider
    {
        private const string Layout =
            "${longdate} ${level:uppercase=true} [${mdlc:item=Category}] [${mdlc:item=CorrelationId}${mdlc:item=TransactionId}] ${logger:shortName=true} - ${message}${onexception:${newline}${exception:format=tostring}}";

        /// <summary>
        /// Two targets: a daily file under logPath, named after the application, and the console.
        /// logToFile turns the file target on (service mode), logToConsole the console target
        /// (console mode); each target takes messages from its own minimum level.
        /// </summary>
        public LoggerProvider(LogLevel fileMinLevel, LogLevel consoleMinLevel, string logPath, string applicationName,
            bool logToFile, bool logToConsole)
        {
            var configuration = new LoggingConfiguration();
            if (logToFile)
            {
                var file = new FileTarget("file")
                {
                    FileName = System.IO.Path.Combine(logPath, applicationName + ".${shortdate}.log"),
                    Layout = Layout
                };
                configuration.AddRule(fileMinLevel, LogLevel.Fatal, file);
            }
            if (logToConsole)
            {
                configuration.AddRule(consoleMinLevel, LogLevel.Fatal, new ConsoleTarget("console") { Layout = Layout });
            }
            LogManager.Configuration = configuration;
        }

        public ILogger GetLogger(Type type)
        {
            return new Logger(LogManager.GetLogger(type.FullName));
        }

        private class Logger : ILogger
        {
            private readonly global::NLog.Logger _logger;

            public Logger(global::NLog.Logger logger)
            {
                _logger = logger;
            }

            public LogicalContext LogicalContext { get; } = new LogicalContext();

            public void Debug(string message) => _logger.Debug(message);
            public void Info(string message) => _logger.Info(message);
            public void Warn(string message) => _logger.Warn(message);
            public void Error(string message) => _logger.Error(message);
            public void Error(Exception exception, string message) => _logger.Error(exception, message);
        }
    }
}
