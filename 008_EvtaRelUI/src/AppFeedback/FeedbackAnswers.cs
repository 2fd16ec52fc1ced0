using System.Net;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;

namespace EvtaRel.UI.AppFeedback;

/// <summary>Carries the count of answers to this person's own reports that they have not yet seen to the badge in the header. One per session.</summary>
public sealed class FeedbackAnswers
{
    /// <summary>
    /// When this says true, every count is forced to zero and nothing is asked of the server.
    /// </summary>
    private readonly Func<bool> _oneClient;

    /// <summary>
    /// Raised on every open; a list read that started at an older value is stale and is ignored.
    /// </summary>
    private int _opens;

    private readonly object _gate = new();

    /// <summary>
    /// Report id to the answer time it had when opened here; a later answer has a different time
    /// and shows as new again.
    /// </summary>
    private readonly Dictionary<int, DateTime?> _read = new();

    /// <summary>
    /// Ids the last list read counted as new; opening one removes it so it stops showing as new.
    /// </summary>
    private HashSet<int> _marked = new();

    /// <summary>
    /// Ids already taken off the count since the last read, so opening the same report twice lowers
    /// it only once.
    /// </summary>
    private readonly HashSet<int> _dropped = new();

    public FeedbackAnswers(Func<bool>? oneClient = null) => _oneClient = oneClient ?? (() => false);

    public int Count { get; private set; }

    /// <summary>Fires when the count changes, so the badge is repainted rather than waiting on the next repaint it has nothing to do with.</summary>
    public event Action? Changed;

    /// <summary>Fires when a signal says an answer came, so the count is asked for again.</summary>
    public event Action? Wanted;

    /// <summary>Asks for the count, from the screen bundle where it carries it and from the API otherwise; a server that does not know the question counts none.</summary>
    public async Task RefreshAsync(IRaldalioApiClient api, ScreenBundle? screen = null)
    {
        if (_oneClient())
        {
            Set(0);
            return;
        }

        try
        {
            // A null or older bundle falls back to the API call.
            var count = await (screen?.Has("feedback-new") == true ? screen.FeedbackNewAsync() : api.GetMyNewFeedbackAnswersAsync());

            lock (_gate)
            {
                // The new count is the server's, so earlier local drops no longer apply.
                _dropped.Clear();
            }

            Set(count);
        }
        catch (ApiException e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            Set(0);
        }
        catch (Exception)
        {
            // A failed refresh keeps the last count.
        }
    }

    /// <summary>How many answers have been opened this session, so a list read can tell whether an answer was opened while it was on its way.</summary>
    public int ReadMark => _opens;

    /// <summary>Takes the new answers from the list the page has just read, unless an answer was opened since the read started.</summary>
    public void Listed(IReadOnlyCollection<FeedbackSentDto> mine, int? startedAt = null)
    {
        if (_oneClient())
        {
            Set(0);
            return;
        }

        // Runs before the stale check so the page's items are corrected even when the count is not
        // taken.
        Settle(mine);

        int count;

        lock (_gate)
        {
            // An answer opened since the read started is not reflected in it, so the read would count it again.
            if (startedAt is { } at && at != _opens)
            {
                return;
            }

            _marked = [.. mine.Where(m => m.NewAnswer).Select(m => m.Id)];

            _dropped.Clear();

            count = _marked.Count;
        }

        Set(count);
    }

    /// <summary>Answers already opened here, for the same answer, no longer show as new, without waiting on the server's mark.</summary>
    /// <returns>Whether anything settled, so the page can repaint once.</returns>
    public bool Settle(IEnumerable<FeedbackSentDto>? mine)
    {
        if (mine is null)
        {
            return false;
        }

        var any = false;

        lock (_gate)
        {
            if (_read.Count == 0)
            {
                return false;
            }

            foreach (var m in mine)
            {
                if (m.NewAnswer && _read.TryGetValue(m.Id, out var seen) && seen == m.AnsweredAt)
                {
                    m.NewAnswer = false;
                    any = true;
                }
            }
        }

        return any;
    }

    public bool IsNew(FeedbackMineDto report)
    {
        lock (_gate)
        {
            return report.NewAnswer || _marked.Contains(report.Id);
        }
    }

    public async Task OpenedAsync(IRaldalioApiClient api, FeedbackMineDto report)
    {
        var known = false;

        lock (_gate)
        {
            _opens++;

            _read[report.Id] = report.AnsweredAt;

            _marked.Remove(report.Id);

            // Add returns false for an id already dropped, so the count goes down once per report
            // per read.
            known = _dropped.Add(report.Id);
        }

        if (known)
        {
            // Count is set directly here; Changed is raised below whether or not it moved.
            Count = Math.Max(0, Count - 1);
        }

        Changed?.Invoke();

        try
        {
            await api.MarkMyFeedbackReportSeenAsync(report.Id);
        }
        catch (Exception)
        {
            // Forgetting the local read lets the answer show as new again, as the server still has
            // it unseen.
            lock (_gate)
            {
                // Only while it is the same answer still: an answer that landed meanwhile has replaced it and is left alone.
                if (_read.TryGetValue(report.Id, out var seen) && seen == report.AnsweredAt)
                {
                    _read.Remove(report.Id);
                }
            }
        }
    }

    /// <summary>Asks for the count again when an arrived notification says a report was answered.</summary>
    public void Heard(IReadOnlyList<Raldalio.Application.DTOs.Notifications.NotificationFeedItemDto> arrived)
    {
        if (arrived.Any(n => n.Kind == "feedbackAnswered"))
        {
            Wanted?.Invoke();
        }
    }

    /// <summary>Nothing known of a signed-out session, so the badge goes with it.</summary>
    public void Clear()
    {
        lock (_gate)
        {
            _read.Clear();

            _marked.Clear();

            _dropped.Clear();
        }

        Set(0);
    }

    private void Set(int count)
    {
        // Negative counts are shown as zero.
        count = Math.Max(0, count);

        // Repaint only on a real change.
        if (Count == count)
        {
            return;
        }

        Count = count;

        Changed?.Invoke();
    }
}
