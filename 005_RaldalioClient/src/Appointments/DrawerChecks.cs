using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Reads the server checks on a booking for the drawer, the chip, the clear card and the buttons.
/// Two dialects:
/// <para />
/// WHEN = grey ℹ, never takes a reason: checks that are not waiting on an answer, for the WHEN codes
/// or for 9/10 past the first date.
/// <para />
/// CHECKS (everything else) = the practitioner answers the question with a reason: red when the slot
/// cannot yield, grey ! otherwise, ✓ when answered.
/// </summary>
public static class DrawerChecks
{
    /// <summary>
    /// Checks with these codes are shown as information, unless they are waiting on an answer.
    /// </summary>
    private static readonly ApptCheckCode[] WhenCodes =
    {
        ApptCheckCode.WorkerAbsent,
        ApptCheckCode.WorkerAlreadyWorking,
        ApptCheckCode.FamilyAlreadyWorking,
        ApptCheckCode.ClientRoster,
    };

    /// <summary>
    /// A travel check (9, away overnight — drive in; 10, away overnight — drive home) that falls on
    /// <paramref name="firstDate"/> or carries no date.
    /// </summary>
    public static bool IsTravelRow(ApptCheckDto c, DateTime firstDate) =>
        c.Code is ApptCheckCode.TravelFromBeforeEnded or ApptCheckCode.TravelToAfterStarts
        && (c.Date is null || c.Date.Value.Date == firstDate.Date);

    /// <summary>
    /// One worker's checks INSIDE WHEN at <paramref name="firstDate"/>: not waiting on an answer, and
    /// either a WHEN code or a travel check past the first date.
    /// </summary>
    public static bool InWhen(ApptCheckDto c, DateTime firstDate) =>
        c.Level != ApptCheckLevel.Needed
        && (WhenCodes.Contains(c.Code)
            || (c.Code is ApptCheckCode.TravelFromBeforeEnded or ApptCheckCode.TravelToAfterStarts && !IsTravelRow(c, firstDate)));

    /// <summary>One worker's checks still INSIDE CHECKS at <paramref name="firstDate"/> — the practitioner's to answer.</summary>
    public static bool InChecks(ApptCheckDto c, DateTime firstDate) => !InWhen(c, firstDate) && !IsTravelRow(c, firstDate);

    /// <summary>The glyph for a check's level — a halted conflict is ✕, the other calendar lines keep their mark.</summary>
    public static string Mark(ApptCheckLevel level, bool answered = false) => level switch
    {
        ApptCheckLevel.Conflict => "✕",
        ApptCheckLevel.Warning => "!",
        // an unanswered ask is a thing to answer
        ApptCheckLevel.Needed => answered ? "✓" : "!",
        _ => "✓"
    };

    /// <summary>The tone for a check's level, on a calendar line or a drawer row.</summary>
    public static string Tone(ApptCheckLevel level, bool answered = false) => level switch
    {
        ApptCheckLevel.Conflict => "error",
        ApptCheckLevel.Warning => "warn",
        ApptCheckLevel.Needed => answered ? "ok" : "warn",
        _ => "ok"
    };

    /// <summary>A row's words — the calendar's EN prefix then the service's line.</summary>
    public static string Words(ApptCheckDto c) => c.Date is { } d ? $"{d.ToString("ddd d MMM", RosterView.En)} · {c.Text}" : c.Text;

    /// <summary>
    /// Whether to show the client's hours: only for <see cref="ApptCheckCode.ClientHoursExceeded"/>, when the
    /// hours with this booking go over what she is authorised.
    /// </summary>
    public static bool ShowsHours(ApptCheckDto c) =>
        c.Code == ApptCheckCode.ClientHoursExceeded && c.Hours is { Authorised: { } limit } && c.Hours.WithThis > limit + 0.001;

    /// <summary>
    /// The open questions among the checks: the checks waiting on an answer, one card per code and
    /// <see cref="ReasonPerson"/>, with the number of further dates; answered only when every date is.
    /// The client-hours card carries its measured hours.
    /// </summary>
    public static IReadOnlyList<Ask> Asks(IEnumerable<ApptCheckDto> checks)
    {
        // Cards keep the order in which each (code, person) group first appears in the checks.
        var asks = new List<Ask>();

        // Only checks waiting on an answer become cards. Grouping by the wildcard-normalised
        // person merges every worker's InThisCareReceiver check into one card.
        foreach (var g in checks.Where(c => c.Level == ApptCheckLevel.Needed)
                                .GroupBy(c => (c.Code, ReasonPerson(c))))
        {
            // The card shows the first check in the group's own order; the later ones are only
            // counted. Three dates for one code and person give MoreDates = 2.
            var first = g.First();
            // A group counts as answered only when all its dates are, so one open date keeps the
            // whole card open.
            asks.Add(new Ask(g.Key.Code, g.Key.Item2, first.Label, Words(first), g.Count() - 1, g.All(c => c.Answered),
                first.Code == ApptCheckCode.ClientHoursExceeded ? first.Hours : null));
        }

        // An input with no checks waiting on an answer gives an empty list, not null.
        return asks;
    }

    /// <summary>
    /// The person a stored reason is keyed by: null (the wildcard) for an
    /// <see cref="ApptCheckCode.InThisCareReceiver"/> check, so one answer covers every worker's overlap
    /// with her; the check's own person otherwise.
    /// </summary>
    public static int? ReasonPerson(ApptCheckDto c) => c.Code == ApptCheckCode.InThisCareReceiver ? null : c.PersonId;

    /// <summary>The reason owed or answered for (<paramref name="code"/>, <paramref name="personId"/>) — the person row wins over the wildcard.</summary>
    public static string? ReasonOf(IReadOnlyList<ApptOverrideDto> overrides, ApptCheckCode code, int? personId = null) =>
        (overrides.FirstOrDefault(o => o.Code == code && o.PersonId == personId)
         ?? overrides.FirstOrDefault(o => o.Code == code && o.PersonId is null))?.Reason;

    /// <summary>Set or clear (blank) the reason owed or answered for (<paramref name="code"/>, <paramref name="personId"/>).</summary>
    public static void SetReason(List<ApptOverrideDto> overrides, ApptCheckCode code, int? personId, string? reason)
    {
        // Only the exact (code, person) row is touched here; a wildcard row is never changed when
        // a person is given, unlike ReasonOf, which falls back to it.
        var row = overrides.FirstOrDefault(o => o.Code == code && o.PersonId == personId);
        // A blank or whitespace-only reason means clear, so no row is ever stored with an empty
        // reason.
        if (string.IsNullOrWhiteSpace(reason))
        {
            // Clearing a reason that was never set does nothing and does not throw.
            if (row is not null) overrides.Remove(row);
            return;
        }

        // This adds at most one row per (code, person), because an existing row is always reused.
        if (row is null)
        {
            row = new ApptOverrideDto { Code = code, PersonId = personId };
            overrides.Add(row);
        }
        row.Reason = reason;
    }

    /// <summary>
    /// The cockpit tag for the loaded checks: <c>Fix</c> where there is a conflict, <c>Check</c> where there
    /// is a warning or an unanswered question. Null when everything has been checked — the caller owns that green.
    /// </summary>
    public static (string Title, string Tone)? Tag(IEnumerable<ApptCheckDto> checks)
    {
        // A plain enumerable is buffered once because it is scanned twice below; a collection
        // passed in is used as is.
        var all = checks as ICollection<ApptCheckDto> ?? checks.ToList();

        // Conflict is checked before warnings, so any one conflict makes the tag Fix, whatever
        // else is open.
        if (all.Any(c => c.Level == ApptCheckLevel.Conflict))
            return ("Fix", "err");
        // An answered question no longer counts, so a set of checks that is all answered questions
        // and info rows yields null.
        if (all.Any(c => c.Level == ApptCheckLevel.Warning || (c.Level == ApptCheckLevel.Needed && !c.Answered)))
            return ("Check", "warn");
        return null;
    }

    /// <summary>The worker card's chips for one loaded registry claim: her warnings, conflicts and unanswered
    /// checks, worst first, then her troubled travel rows, at most five. Empty when the server has nothing for her yet.</summary>
    public static IReadOnlyList<(string Chip, string Color)> Chips(ApptBookCheckDto? check, int personId)
    {
        // A booking with no server result yet gives no chips, rather than an empty list built from
        // nothing.
        if (check is null) return Array.Empty<(string, string)>();

        // A worker with no entry, or with no travel list, gets an empty travel list, so only her
        // check rows count.
        var travel = (check.Workers.FirstOrDefault(w => w.WorkerId == personId)?.Travel ?? new())
            .Where(t => t.Level is ApptCheckLevel.Warning or ApptCheckLevel.Conflict)
            .Select(t => (Chip: TravelChip(t), Color: t.Level == ApptCheckLevel.Conflict ? "n" : "i"))
            .ToList();

        // dedup by the rendered text
        return check.Checks
            .Where(c => c.PersonId == personId && c.Code != ApptCheckCode.WorkersLocationUnknown
                        && (travel.Count == 0 || c.Code is not (ApptCheckCode.TravelFromBeforeEnded or ApptCheckCode.TravelToAfterStarts))
                        && (c.Level is ApptCheckLevel.Warning or ApptCheckLevel.Conflict || (c.Level == ApptCheckLevel.Needed && !c.Answered)))
            .OrderByDescending(c => c.Level)
            .Select(c => (Chip: c.Label, Color: c.Level == ApptCheckLevel.Conflict ? "n" : "i"))
            .Concat(travel)
            .Where(x => x.Chip.Length > 0)
            .DistinctBy(x => x.Chip)
            .Take(5)
            .ToList();
    }

    /// <summary>A worker card's tone: red where she cannot take it; amber where there is a warning or a reason is owed; plain otherwise.</summary>
    public static string CardTone(ApptCheckLevel level, bool reasonOwed = false) => level switch
    {
        ApptCheckLevel.Conflict => "no",
        ApptCheckLevel.Warning => "warn",
        ApptCheckLevel.Needed when reasonOwed => "warn",
        _ => ""
    };

    // the travel-row presentation — both banners say the same sentence
    public static string TravelTitle(ApptTravelRowDto t) => t.Side switch
    {
        ApptTravelSide.Before => $"Travel from {t.Title ?? "the shift before"}",
        ApptTravelSide.After => $"Travel to {t.Title ?? "the shift after"}",
        _ => "First shift of the day"
    };

    /// <summary>
    /// The sub-line under a travel row's title, made from its place and time, or the text for the
    /// first shift.
    /// </summary>
    public static string TravelSub(ApptTravelRowDto t)
    {
        // A first-shift row returns Text even when it is blank.
        if (t.Side == ApptTravelSide.Start) return t.Text; // first-shift row: the verdict line is the whole message

        // For a Before row the time is when the earlier shift ends, for an After row when the
        // later one starts; with no time this part is left blank.
        var when = t.At is { } at ? $"{(t.Side == ApptTravelSide.Before ? "ends" : "starts")} {SeriesRules.Clock(at)}" : "";
        // Blank parts are dropped so no stray separator appears; with neither place nor time the
        // line is empty.
        return string.Join(" · ", new[] { t.Place, when }.Where(x => !string.IsNullOrEmpty(x)));
    }

    /// <summary>
    /// A first-shift row with no warning or conflict has no tone rather than ok, so it does not
    /// read as a checked journey.
    /// </summary>
    public static string TravelTone(ApptTravelRowDto t) => t.Level switch
    {
        ApptCheckLevel.Warning => "warn",
        ApptCheckLevel.Conflict => "error",
        _ => t.Side == ApptTravelSide.Start ? "" : "ok"
    };

    /// <summary>The drivable verdict, dropped on the first-shift row: its sub-line is the place.</summary>
    public static string? TravelLine(ApptTravelRowDto t) => t.Side != ApptTravelSide.Start && !string.IsNullOrWhiteSpace(t.Text) ? t.Text : null;

    /// <summary>"32 min · 27.5 km", prefixed "about " when estimated.</summary>
    public static string TravelMetric(ApptTravelRowDto t) => t.DriveMinutes is { } m
        ? $"{(t.Estimated ? "about " : "")}{m} min{(t.Km is { } km ? $" · {km.ToString("0.0", RosterView.En)} km" : "")}"
        : "";

    /// <summary>One travel row as the check card's chip: the same facts, one step, with direction words.</summary>
    private static string TravelChip(ApptTravelRowDto t) => t.Side switch
    {
        ApptTravelSide.Before => $"Travel from {t.Title ?? "before"}{(t.Level == ApptCheckLevel.Conflict ? " · too tight" : "")}",
        ApptTravelSide.After => $"Travel to {t.Title ?? "after"}{(t.Level == ApptCheckLevel.Conflict ? " · too tight" : "")}",
        _ => "" // the Start row is drawer detail
    };

    /// <summary>
    /// One OPEN CHECK the drawer asks, one card per check. <see cref="Code"/> plus the
    /// <see cref="ReasonPerson"/>-normalised person id is the identity that keys the stored reason.
    /// <see cref="ApptCheckCode.ClientHoursExceeded"/> cards carry their measured <see cref="Hours"/>, whichever the answer.
    /// </summary>
    public sealed record Ask(ApptCheckCode Code, int? PersonId, string Label, string Text, int MoreDates, bool Answered, ApptClientHoursDto? Hours = null);
}
