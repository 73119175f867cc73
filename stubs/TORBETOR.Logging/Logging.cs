// Stand-in for the TORBETOR.Logging library (not to be had here): the logger contracts the agent
// calls. TORBETOR.Logging.NLog below hands every call on to NLog.
using System;

namespace TORBETOR.Logging
{
    public interface ILoggerProvider
    {
        ILogger GetLogger(Type type);
    }

    public interface ILogger
    {
        LogicalContext LogicalContext { get; }
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(Exception exception, string message);
    }

    public enum LoggingContextProperty
    {
        CorrelationId,
        TransactionId
    }

    /// <summary>
    /// Base categories; a program may cast its own enum values (numbered past these) to it.
    /// </summary>
    public enum LogCategory
    {
        Debug,
        Version
    }

    /// <summary>
    /// Values that stay with the current logical call (async flow included) until disposed.
    /// </summary>
    public class LogicalContext
    {
        public const string CategoryKey = "Category";

        public IDisposable Push(LoggingContextProperty property, string value)
        {
            return global::NLog.MappedDiagnosticsLogicalContext.SetScoped(property.ToString(), value);
        }

        public IDisposable PushCategory(LogCategory category)
        {
            return global::NLog.MappedDiagnosticsLogicalContext.SetScoped(CategoryKey, category.ToString());
        }
    }
}
