using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace EvtaRel.Hybrid;

/// <summary>
/// Carries the updater's log into the file a user is asked to look at.
/// </summary>
internal sealed class UpdateLogProvider : ILoggerProvider
{
    /// <summary>
    /// The category prefixes it takes; every other category gets a logger that writes nothing.
    /// </summary>
    internal static readonly string[] Categories = ["EvtaRel.Hybrid.VelopackUpdateService", "EvtaRel.UI.Updates."];

    /// <summary>
    /// Ordinal prefix match: "EvtaRel.UI.Updates." takes every category under that namespace, but
    /// not "EvtaRel.UI.UpdatesX".
    /// </summary>
    public static bool Takes(string category) => Categories.Any(c => category.StartsWith(c, StringComparison.Ordinal));

    /// <summary>
    /// The source is the text after the last dot, e.g. "EvtaRel.Hybrid.VelopackUpdateService" gives
    /// "VelopackUpdateService".
    /// </summary>
    public ILogger CreateLogger(string categoryName) => Takes(categoryName)
        ? new Writer(path ?? UpdateLog.FilePath, categoryName[(categoryName.LastIndexOf('.') + 1)..])
        : NullLogger.Instance;

    /// <summary>
    /// A null path means the live update log; a given path lets lines go elsewhere.
    /// </summary>
    public UpdateLogProvider(string? path = null) => this.path = path;
    private string? path;

    public void Dispose()
    {
    }

    private sealed class Writer(string path, string source) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Debug and Trace are dropped; Information and above are written.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

        public void Log<TState>(
            LogLevel logLevel,
            EventId eventId,
            TState state,
            Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            // The exception is appended as type and message only, keeping each entry to one line
            // without a stack trace.
            var text = formatter(state, exception);
            if (exception is not null)
                text += $" ({exception.GetType().Name}: {exception.Message})";

            // Information lines carry no level prefix; others are prefixed, e.g. "Warning: ...".
            UpdateLog.WriteTo(
                path,
                source,
                logLevel == LogLevel.Information ? text : $"{logLevel}: {text}",
                DateTime.Now);
        }
    }
}
