using Raldalio.Core.Enums;

namespace Raldalio.Core.Services;

/// <summary>
/// How ending a client's whole service is decided, stated apart from the database: who may end it, and when.
/// </summary>
public static class ClientServiceEndRules
{
    /// <summary>The person is not a client at all, so their service is not ended here.</summary>
    public const string NotAClient = "NOT_A_CLIENT";

    /// <summary>Their service has already ended.</summary>
    public const string AlreadyEnded = "SERVICE_ALREADY_ENDED";

    /// <summary>The client holds no service lines, so there is nothing to end.</summary>
    public const string NoLines = "NO_SERVICE_LINES";

    /// <summary>Some service lines have not ended.</summary>
    public const string Outstanding = "SERVICE_LINES_OUTSTANDING";

    /// <summary>Every line has ended, but their last day of service has not yet passed in NZ.</summary>
    public const string NotYet = "LAST_DAY_NOT_PASSED";

    /// <summary>Where one line stands: running, waiting on approval, or ended.</summary>
    public static ClientEndLineState StateOf(ClientEndLine l)
    {
        ServiceLineStatus status = l.Status;
        // An exited line whose exit still waits on approval counts as not yet ended, so it blocks
        // the end the same way a pending exit does.
        if (status == ServiceLineStatus.Exited) return l.ExitPending ? ClientEndLineState.AwaitingApproval : ClientEndLineState.Ended;
        return status == ServiceLineStatus.PendingExit ? ClientEndLineState.AwaitingApproval : ClientEndLineState.Running;
    }

    /// <summary>
    /// The last day of service and how they left, once every line has ended: the latest last day among the lines that record
    /// an exit, failing that among the lines added in error, failing that among any ended line with a day. On the same day a
    /// line that was not a transfer comes first, then the newest line. Nothing at all when no ended line was left with a day.
    /// </summary>
    public static (DateTime? Day, ReasonForExit? Reason) RecordedDay(IEnumerable<ClientEndLine> ended)
    {
        // Only ended lines with a last day take part; a running or awaiting line never sets the
        // recorded day, even when passed in.
        var withDay = ended.Where(l => StateOf(l) == ClientEndLineState.Ended && l.LastDay.HasValue).ToList();
        var exit = withDay.Where(l => l.ExitReason is not (null or ReasonForExit.AddedInError)).ToList();
        var inError = withDay.Where(l => l.ExitReason == ReasonForExit.AddedInError).ToList();
        // The fallback order means a real exit reason always wins over a later line added in
        // error, and a line added in error wins over one with no reason at all.
        var record = (exit.Count > 0 ? exit : inError.Count > 0 ? inError : withDay)
            .OrderByDescending(l => l.LastDay!.Value.Date)
            .ThenBy(l => l.ExitReason == ReasonForExit.TransferringService ? 1 : 0)
            .ThenByDescending(l => l.LineId)
            .FirstOrDefault();
        // The time of day is dropped, so a last day stored with a time still compares as a plain
        // date.
        return record is null ? (null, null) : (record.LastDay!.Value.Date, record.ExitReason);
    }

    /// <summary>
    /// What ending a service should do, given where each line stands and today's date in NZ: whether they may be ended now,
    /// why not if they may not, and, when they may, the recorded last day of service and how they left.
    /// </summary>
    public static ClientEndAssessment Assess(IReadOnlyList<ClientEndLine> lines, bool isClient, DateTime? endedOn, DateTime nzToday)
    {
        // The refusals are checked in this order, so a non-client is refused as such even when
        // they also hold no lines or have already ended.
        if (!isClient) return Refused(lines, NotAClient, "Only a client's service is ended here. A staff member leaves through Request termination.");
        if (endedOn.HasValue)
        {
            var onDay = endedOn.Value;
            return Refused(lines, AlreadyEnded, $"This client's service already ended on {Long(onDay)}. To bring them back, add a New referral on Services.");
        }
        if (lines.Count == 0) return Refused(lines, NoLines, "This client holds no service lines, so there is no service to end.");

        // True when no line is still running, even if some wait on approval; it is reported
        // alongside the refusal so the caller can tell the two apart.
        var humanEnded = lines.All(l => StateOf(l) is not ClientEndLineState.Running);
        var stillOpen = lines.Where(l => StateOf(l) is not ClientEndLineState.Ended).ToList();
        if (stillOpen.Count > 0)
        {
            var phrases = string.Join("; ", stillOpen.Select(l => l.Label + " (" + Why(l) + ")"));
            return new ClientEndAssessment(humanEnded, false, Outstanding,
                "Every service line has to end first. Still to end: " + phrases + ".", null, null, null, lines, stillOpen);
        }

        var (lastDay, reason) = RecordedDay(lines);
        // When every line ended but none kept a last day, the end is allowed and today in NZ
        // stands as the last day, with the reason left as found.
        if (lastDay is null) return new ClientEndAssessment(true, true, null, null, nzToday.Date, null, reason, lines, Array.Empty<ClientEndLine>());
        var day = lastDay.Value.Date;
        // A last day of today also waits: the service only ends once the whole of that day has
        // passed, so a last day of 5 March ends by itself on 6 March.
        if (day >= nzToday.Date)
        {
            // The last day of service has not passed yet, so the service ends by itself the day after it.
            var closeDay = day.AddDays(1);
            return new ClientEndAssessment(true, false, NotYet, $"Their last day of service is {Long(day)}. Their service ends by itself on {Long(closeDay)}.", day, closeDay, reason, lines, Array.Empty<ClientEndLine>());
        }

        return new ClientEndAssessment(true, true, null, null, day, null, reason, lines, Array.Empty<ClientEndLine>());
    }

    /// <summary>The reason of exit in plain words, for the end form.</summary>
    public static string ReasonWords(ReasonForExit? r) => r switch
    {
        ReasonForExit.OutcomesAchieved => "Outcomes achieved",
        ReasonForExit.MovedOutOfRegion => "Moved out of region",
        ReasonForExit.NotEngaging => "Not engaging",
        ReasonForExit.ServiceNoLongerMeetsTheNeeds => "Service no longer meets their needs",
        ReasonForExit.ChangeOfProviders => "Changed provider",
        ReasonForExit.NotHappyWithService => "Not happy with the service",
        ReasonForExit.ClientDeath => "Client death",
        ReasonForExit.NotTheRightService => "Not the right service",
        ReasonForExit.CancelledByClient => "Cancelled by the client",
        ReasonForExit.TransferringService => "Transferred",
        ReasonForExit.AddedInError => "Added in error",
        _ => "Service ended"
    };

    /// <summary>
    /// The one line the audit carries when a whole service ends: the last day of service, then the primary team they left and
    /// how many others, or, when no team is named as primary, how many teams they left in all.
    /// </summary>
    public static string AuditDescription(DateTime lastDay, string? primaryTeam, int teamCount)
    {
        var day = lastDay.ToString("dd MMM yyyy", NzCulture.Nz);
        var ended = $"Service ended, last day of service {day}.";
        // Zero teams is checked first, so a named primary team with a count of zero still reads as
        // on no team.
        if (teamCount == 0) return ended + " They were on no team.";
        if (!string.IsNullOrWhiteSpace(primaryTeam))
        {
            // The primary team is counted within teamCount: three teams with a primary named reads
            // as that team and 2 other teams.
            var others = teamCount - 1;
            var detail = others > 0 ? $" and {others} other team{(others == 1 ? "" : "s")}" : "";
            return $"{ended} Left the team '{primaryTeam}'{detail}.";
        }
        return $"{ended} Left {teamCount} team{(teamCount == 1 ? "" : "s")}.";
    }

    private static string Why(ClientEndLine l) =>
        StateOf(l) == ClientEndLineState.Running ? "still running"
        : l.ExitPending ? "exit waiting on approval"
        : "marked as ending with no exit document, so nobody can approve it";

    /// <summary>The same refusal with nothing to carry, for the ways the end can be off before the lines are read.</summary>
    private static ClientEndAssessment Refused(IReadOnlyList<ClientEndLine> lines, string code, string refusal) =>
        new(false, false, code, refusal, null, null, null, lines, Array.Empty<ClientEndLine>());

    private static string Long(DateTime day) => day.ToString("d MMMM yyyy", NzCulture.Nz);
}
