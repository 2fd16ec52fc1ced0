using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// Links requests to the offline sitting and its answers, resolved from the services the first
/// time either is asked for.
/// </summary>
public sealed class OfflineSittingLink
{
    // Guards against re-entrant resolution on the same thread: a service built while resolving
    // that asks this link for the sitting again gets nothing rather than recursing.
    [ThreadStatic]
    private static bool t_resolving;

    private readonly IServiceProvider? _services;
    private IOfflineSitting? _sitting;
    private IOfflineAnswers? _answers;
    /// <summary>
    /// Volatile so a thread that sees it set also sees the sitting and answers written before it.
    /// </summary>
    private volatile bool _resolved;

    /// <summary>
    /// Resolves the sitting and its answers from <paramref name="services"/> the first time either
    /// is read.
    /// </summary>
    /// <param name="services">The services to resolve <see cref="IOfflineSitting"/> and
    /// <see cref="IOfflineAnswers"/> from.</param>
    public OfflineSittingLink(IServiceProvider services)
    {
        _services = services ?? throw new ArgumentNullException(nameof(services));
    }

    /// <summary>Binds both explicitly.</summary>
    /// <param name="sitting">The sitting to bind.</param>
    /// <param name="answers">The answers to bind to <paramref name="sitting"/>.</param>
    public OfflineSittingLink(IOfflineSitting sitting, IOfflineAnswers answers)
    {
        // Explicit binding skips resolution for good, including nulls passed here.
        _sitting = sitting;
        _answers = answers;
        _resolved = true;
    }

    /// <summary>The key under which a request's options carry the token that cancels its answer.
    /// </summary>
    public static HttpRequestOptionsKey<CancellationToken> AnswerCancellation { get; } =
        new("Raldalio.Offline.AnswerCancellation");

    /// <summary>The sitting in force when a request reads this.</summary>
    public IOfflineSitting? Sitting
    {
        get
        {
            Resolve();
            return _sitting;
        }
    }

    /// <summary>The answers that go with it, or <see langword="null"/> when there are none.
    /// </summary>
    public IOfflineAnswers? Answers
    {
        get
        {
            Resolve();
            return _answers;
        }
    }

    private void Resolve()
    {
        // Nothing to do once resolved, without services, or while a resolution is already running
        // on this thread.
        if (_resolved || _services is null || t_resolving)
        {
            return;
        }

        // Per-thread flag, so a resolution on another thread is not blocked by it.
        t_resolving = true;

        try
        {
            // Each service is resolved on its own, so a fault building one is logged and the rest
            // are still resolved.
            IOfflineSitting? sitting;

            try
            {
                sitting = _services.GetService<IOfflineSitting>();
            }
            catch (Exception exception)
            {
                // Could not be built; left unresolved, so the next read tries again.
                Log(exception, "sitting");
                // A sitting that fails to build leaves the link unresolved, so every later read
                // tries again.
                return;
            }

            IOfflineAnswers? answers = null;

            // With no sitting neither answers nor the guard are built, and the link settles as
            // resolved with both null.
            if (sitting is not null)
            {
                try
                {
                    answers = _services.GetService<IOfflineAnswers>();
                }
                catch (Exception exception)
                {
                    Log(exception, "answers");
                }

                // The cache guard is built for its own sake alongside the sitting.
                try
                {
                    _ = _services.GetService<SittingCacheGuard>();
                }
                catch (Exception exception)
                {
                    Log(exception, "cache guard");
                }
            }

            // Answers are stored before the flag is set, so a reader that sees it resolved sees
            // both fields set.
            _answers = answers;
            _sitting = sitting;
            _resolved = true;
        }
        finally
        {
            t_resolving = false;
        }
    }

    /// <summary>One line through whatever logging the services carry, for a build that failed while
    /// resolving: the part that was being built, and the exception's type.</summary>
    private void Log(Exception ex, string what)
    {
        try
        {
            _services?.GetService<ILogger<OfflineSittingLink>>()
                ?.LogWarning("The offline sitting's {Part} could not be built ({Exception})", what, ex.GetType().Name);
        }
        catch
        {
            // Logging itself failed; there is nothing else to report through.
        }
    }
}
