using Raldalio.Application.DTOs.Management;

namespace EvtaRel.UI.Platform;

/// <summary>
/// What the Faults badge may say: the live problem count of a Now reading, and
/// why. Cleared when the reading no longer applies.
/// </summary>
public sealed class FaultLiveCount
{
    /// <summary>
    /// What is wrong, when the count above says anything. A stall in progress is
    /// named first, then a slow last hour, then what ServerRules finds in the
    /// server's facts.
    /// </summary>
    public string? Reason { get; private set; }

    public void From(NowReading reading)
    {
        // Reasons are picked in order: a stall in progress, then a p95 of 30000 ms or more, then
        // ServerRules.
        var reason = reading.StallsToday.InProgress != null ? "A stall is in progress on this server"
            : reading.LastHour.P95Ms >= 30000 ? "The last hour's 95th percentile is past Very slow"
            : ServerRules.CollationProblem(reading.Facts);
        // A LiveCount of zero or less clears both the count and the reason. A positive count
        // always carries some reason.
        this.Set(reading.LiveCount > 0 ? reading.LiveCount : null, reading.LiveCount > 0 ? reason ?? "Something is wrong on this server now" : null);
    }

    public void Clear() => this.Set(null, null);

    public int? Count { get; private set; }

    /// <summary>
    /// Told when the count goes from quiet to a count — once, not once per poll.
    /// </summary>
    public event Action? Began;

    public event Action? Changed;

    private void Set(int? count, string? reason)
    {
        // Nothing is raised when neither the count nor the reason has changed, so repeated polls
        // stay quiet.
        if (this.Count == count && this.Reason == reason)
            return;
        var wasQuiet = this.Count == null;
        this.Count = count;
        this.Reason = reason;
        this.Changed?.Invoke();
        // Began fires only on a change from null to a count, never when one count changes to
        // another.
        if (wasQuiet && count != null)
            this.Began?.Invoke();
    }
}
