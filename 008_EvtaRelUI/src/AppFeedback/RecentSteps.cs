using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Diagnostics;

namespace EvtaRel.UI.AppFeedback;

/// <summary>
/// The story of the last few screens and calls behind a piece of feedback.
///
/// Together with the reference numbers of the app's own problems, it is what a report
/// sends by default.
///
/// Deliberately off the clock: a thing's UTC, like a trace's, because it is only ever put
/// next to another UTC instant.
///
/// Its only subscriptions are to singletons that already live for the whole app (auth, connection).
/// </summary>
public sealed class RecentSteps : IRequestSteps
{
    /// <summary>The most recent calls, whatever they were about.</summary>
    public const int KeepCalls = 250;

    /// <summary>
    /// The most recent of everything else. Kept apart from calls, so that a screen making many
    /// calls does not push the screens out. The two lists are merged in time when they are read.
    /// </summary>
    public const int KeepOthers = 120;

    private readonly TimeProvider _clock;
    private readonly IConnectionState? _connection;
    private readonly Queue<FeedbackStep> _calls = new();
    private readonly Queue<FeedbackStep> _others = new();
    private readonly Lock _gate = new();

    private string? _lastScreen;

    // Starts from the situation it found, so that nothing that was already Slow or Unreachable
    // before the first transition is written into the story as news.
    private ConnectionStatus? _lastStatus;

    public RecentSteps(AuthFlow? auth = null, IConnectionState? connection = null, TimeProvider? clock = null)
    {
        _clock = clock ?? TimeProvider.System;
        _connection = connection;

        // Signing out empties the story so one person's steps never go into another's report.
        auth?.Cleared += Clear;

        if (connection is not null)
        {
            // Taken before subscribing, so the first Changed only logs if the status really
            // differs.
            _lastStatus = connection.Status;
            connection.Changed += OnConnectionChanged;
        }
    }

    /// <inheritdoc />
    public void Screen(string relativeUri)
    {
        var screen = ScreenNames.FromRelativeUri(relativeUri);

        lock (_gate)
        {
            // Only when the page actually changed: the same screen asked for again would fill the
            // story with rows that say nothing, and push out what did.
            if (screen == _lastScreen) return;

            _lastScreen = screen;
            Add(_others, KeepOthers, Step("screen", screen));
        }
    }

    /// <inheritdoc />
    public void Record(string kindAndId)
    {
        lock (_gate)
        {
            Add(_others, KeepOthers, Step("record", kindAndId));
        }
    }

    /// <inheritdoc />
    public void Called(string Method, string Route, int? Status, long Ms)
    {
        lock (_gate)
        {
            // Ms is clamped to 0..int.MaxValue before the cast, so a negative or huge duration
            // never wraps.
            Add(_calls, KeepCalls, new FeedbackStep(
                Now,
                "call",
                $"{Method} {Route}",
                Status,
                (int)Math.Clamp(Ms, 0L, int.MaxValue)));
        }
    }

    /// <summary>
    /// The story in time order, with the app's own problems merged in for the part of it
    /// they also cover.
    ///
    /// Problems from before the story begins are left out: two different questions ("what did you
    /// do" and "what went wrong on this screen") are not merged into one list as though they were
    /// the same story.
    /// </summary>
    public IReadOnlyList<FeedbackStep> Snapshot(IEnumerable<ProblemRecord>? problems = null)
    {
        List<FeedbackStep> inMemory;
        lock (_gate)
        {
            // Copied under the lock so sorting and merging happen outside it while other threads
            // keep recording.
            var all = new List<FeedbackStep>(_calls.Count + _others.Count);

            foreach (var step in _calls) all.Add(step);
            foreach (var step in _others) all.Add(step);

            inMemory = all;
        }

        if (inMemory.Count > 0 && problems is not null)
        {
            // The earliest kept step marks where the story begins; older problems are dropped, and
            // with no steps no problems are added.
            var from = inMemory.Min(s => s.At);

            inMemory.AddRange(problems
                .Where(p => p.WhenUtc >= from)
                .Select(p => new FeedbackStep(
                    p.WhenUtc,
                    "problem",
                    $"{p.Reference} · {p.Area ?? "app"} · {p.Severity}")));
        }

        // Calls and other steps are kept in two queues, so they are only in time order after this
        // sort.
        IReadOnlyList<FeedbackStep> ordered = [.. inMemory.OrderBy(s => s.At)];

        return ordered;
    }

    /// <summary>The story begins again.</summary>
    public void Clear()
    {
        lock (_gate)
        {
            _calls.Clear();
            _others.Clear();
            // Resetting the last screen means the next visit, even to the same page, is recorded
            // again.
            _lastScreen = null;
        }
    }

    private void OnConnectionChanged()
    {
        // Only subscribed when a connection was given, so it is never null here.
        var connection = _connection!;

        lock (_gate)
        {
            // Several Changed events can carry the same status; only a real transition adds a
            // step.
            if (connection.Status == _lastStatus) return;

            _lastStatus = connection.Status;

            var what = connection.Status switch
            {
                ConnectionStatus.Online => "Raldalio answers again",
                ConnectionStatus.Slow => "Raldalio is slow to answer",
                _ => $"Raldalio cannot be reached ({connection.Side})",
            };

            Add(_others, KeepOthers, Step("connection", what));
        }
    }

    private FeedbackStep Step(string kind, string summary) => new(Now, kind, summary);

    private DateTime Now => _clock.GetUtcNow().UtcDateTime;

    private static void Add(Queue<FeedbackStep> queue, int keep, FeedbackStep step)
    {
        queue.Enqueue(step);

        while (queue.Count > keep) queue.Dequeue();
    }
}
