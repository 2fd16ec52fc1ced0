using Raldalio.Application.DTOs.Manager;
using Raldalio.Client;
using Raldalio.Client.Funding;

namespace EvtaRel.UI.Manager;

public static class UrgentToDoListRows
{
    public const string NotCheckedIn = "Not checked in";
    public const string RoutineMissed = "Must do routine missed";
    public const string RoutineNoShift = "Must do routine with no shift";
    public const string RoutineBelowTarget = "Routine below target";
    public const string Tile = "Urgent";
    public const string HideLines = "Hide the routines";
    public const string StaffContactedOffice = "Staff contacted office";
    public const string Acknowledged = "Acknowledged";
    public const string QuickAsk = "Answer in one press";
    public const string FollowUpLabel = "Followed up";
    public const string FollowingUpLabel = "Saving…";
    public const string FollowUpTitle = "Follow it up";
    public const string FollowUpAsk = "What did you do?";
    public const string NotNow = "Not now";
    public const int NoteMaxLength = 2000;

    public static readonly string[] Whats = [NotCheckedIn, RoutineMissed, RoutineNoShift, RoutineBelowTarget];

    /// The dashboard's own word for the kind. Anything else is somebody else's row and is left alone.
    private static readonly Dictionary<string, string> WhatOfKind = new(StringComparer.Ordinal)
    {
        ["staffnocheckin"] = NotCheckedIn,
        ["routinemissed"] = RoutineMissed,
        ["routinenoshift"] = RoutineNoShift,
        ["routinetarget"] = RoutineBelowTarget,
    };

    /// Asked again after this long, so the row left waiting is asked about later rather than dropped.
    public static readonly TimeSpan AsksAgainAfter = TimeSpan.FromMinutes(15);

    public static bool IsKind(string kind) => kind is not null && WhatOfKind.ContainsKey(kind);
    public static bool IsWhat(string what) => what is not null && Whats.Contains(what);

    /// The two a manager asked to be told about. The rest stay on the tile.
    public static bool PopsUp(ToDoListRow row) => row.What is NotCheckedIn or RoutineMissed;

    /// <summary>
    /// Both the urgent and feedback kinds can be followed up, but only when the row carries a kind
    /// and ref to save against.
    /// </summary>
    public static bool FollowsUp(ToDoListRow row) =>
        (IsWhat(row.What) || FeedbackToDoListRows.IsWhat(row.What)) && row.FollowUpKind is not null && row.FollowUpRef is not null;

    /// The push that says there is something to see. It does not name the client.
    public static readonly (string Title, string Message) PushAlert =
        ("Urgent: check your To do list", "Someone has not checked in, or a Must do routine was missed. Open Raldalio to follow it up.");

    public static ToDoListRow From(ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // Throws KeyNotFoundException for a kind outside the map, so callers check IsKind first.
        var what = WhatOfKind[dto.Kind];
        var lines = dto.UrgentLines ?? [];
        // Only a missed check-in is tied to a clock time; the routine kinds describe a plan, so
        // they get routine names instead.
        var clockAtHand = what is NotCheckedIn;
        var notifies = what is NotCheckedIn or RoutineMissed;
        // A missing ref becomes empty so the key and FollowUpRef are never null, which FollowsUp
        // needs.
        var key = dto.UrgentRef ?? "";
        // With one line the routine name is the text before the first '·' or ':'; with three lines
        // it reads "3 routines". An empty line list gives "0 routines".
        var when = clockAtHand ? VisitWhen() : lines.Length == 1 ? RoutineOf(lines[0]) : $"{lines.Length} routines";
        // The submission minute is in the key, so the same routine missed again later is a new row
        // and is not hidden by an earlier put-off. For a missed check-in the key has no time, so
        // one visit stays one row.
        var submitted = $"{dto.Kind}:{key}:{dto.SubmittedOn:yyyyMMddHHmm}";

        return new ToDoListRow(
            clockAtHand ? $"{dto.Kind}:{key}" : submitted, what,
            dto.ClientId, string.IsNullOrWhiteSpace(dto.ClientName) ? "Someone" : dto.ClientName, dto.PrimaryTeamName ?? string.Empty, dto.TeamIds,
            when,
            clockAtHand ? dto.ServiceName : null,
            clockAtHand ? (dto.UrgentWorkerName ?? "The roster") : "Check-outs",
            dto.SubmittedOn,
            FundingText.Stamp(dto.SubmittedOn),
            dto.UrgentSummary ?? Why(what, lines),
            age, ToDoListRows.AgeLabel(age, notifies), notifies,
            clockAtHand ? VisitRoute(dto.VisitKey ?? key) : PlanRoute(dto.ClientId),
            null, null, "Client", null, true, dto.SubmittedOn)
        {
            FollowUpKind = dto.Kind,
            FollowUpRef = key,
            Lines = lines,
            DismissToken = dto.UrgentSummary,
        };

        // A missing visit start or end falls back to the submitted time, so the label still shows
        // a time.
        string VisitWhen() => ToDoListRows.VisitWhen(dto.VisitStart ?? dto.SubmittedOn, dto.VisitEnd ?? dto.SubmittedOn, today);
    }

    public static string ShowLines(ToDoListRow row) => $"Show the {row.Lines?.Count ?? 0} routines";

    private static string RoutineOf(string line)
    {
        // A cut at position 0 would leave an empty name, so the whole line is kept instead.
        var cut = line.IndexOfAny(['·', ':']);
        return cut > 0 ? line[..cut].Trim() : line;
    }

    /// <summary>
    /// RoutineMissed with more than one line reads lines[0]; NotCheckedIn and RoutineMissed
    /// guard against no lines.
    /// </summary>
    private static string Why(string what, IReadOnlyList<string> lines) => what switch
    {
        NotCheckedIn when lines.Count > 0 => lines[0],
        NotCheckedIn => "The staff member has not checked in",
        RoutineMissed when lines.Count == 1 => lines[0],
        RoutineMissed when lines.Count == 0 => "A Must do routine was missed",
        RoutineMissed => $"{lines.Count} Must do routines were missed. {lines[0]}",
        RoutineNoShift when lines.Count == 1 => lines[0] + ". Roster a shift, or change the routine",
        RoutineNoShift => string.Join(" · ", lines) + ". Roster a shift, or change the routine",
        _ => lines.Count == 1 ? lines[0] : string.Join(" · ", lines),
    };

    public static string VisitRoute(string key) => "/appointments?visit=" + Uri.EscapeDataString(key);
    public static string PlanRoute(int clientId) => $"/people/{clientId}?tab=plan";

    /// Where a manager on the phone goes from these rows. A person not checked in with a worker id
    /// resolves on the person's screen.
    public static string PhoneRoute(ToDoListRow row, int? workerId)
    {
        // Feedback rows take their own route before any urgent rule applies.
        if (FeedbackToDoListRows.IsWhat(row.What))
        {
            return FeedbackToDoListRows.PhoneRoute(row);
        }

        // Without a worker id a missed check-in falls back to the plan, matching PhoneOpenLabel.
        return row.What == NotCheckedIn && workerId is { } worker ? $"/people/{worker}" : PlanRoute(row.ClientId);
    }

    public static string Title(ToDoListRow row) => row.What switch
    {
        NotCheckedIn => row.Who + " has not checked in",
        RoutineMissed => "Must do routine missed for " + row.Client,
        RoutineNoShift => "Must do routine with no shift for " + row.Client,
        _ when FeedbackToDoListRows.IsWhat(row.What) => FeedbackToDoListRows.Title(row),
        _ => "Routine below target for " + row.Client,
    };

    /// <summary>
    /// The feedback check comes first because a discard pattern with a guard is tried in order.
    /// </summary>
    public static string Next(ToDoListRow row) => row.What switch
    {
        _ when FeedbackToDoListRows.IsWhat(row.What) => FeedbackToDoListRows.Next(row),
        NotCheckedIn => "Check they are safe and the client has support, then say what you did.",
        _ => "Look into it with the staff member, then say what you did.",
    };

    /// The answers that can be given in one press, empty when the row needs a reply to be written.
    public static IReadOnlyList<string> QuickAnswers(ToDoListRow row) => row.What switch
    {
        NotCheckedIn => [StaffContactedOffice, Acknowledged],
        RoutineMissed => [Acknowledged],
        _ => [],
    };

    /// What is saved as the note. The answer alone when there is nothing added, so a press is not
    /// padded with an empty sentence.
    public static string QuickNote(string answer, string? written)
        => string.IsNullOrWhiteSpace(written) ? answer : answer + ". " + written.Trim();

    /// The label that says where the row is acted on.
    public static string OpenLabel(ToDoListRow row) => row.What switch
    {
        _ when FeedbackToDoListRows.IsWhat(row.What) => "Open the shift",
        NotCheckedIn => "Open the shift",
        _ => "Open the plan",
    };

    /// The phone's wording. Someone not checked in with a worker id is asked after on their own
    /// screen; otherwise it is the plan.
    public static string PhoneOpenLabel(ToDoListRow row)
    {
        if (FeedbackToDoListRows.IsWhat(row.What))
        {
            return "Open the shift";
        }

        return row.What == NotCheckedIn && row.WorkerId.HasValue
            ? "Open their profile"
            : "Open the plan";
    }

    public static string FollowUpName(ToDoListRow row) => "Followed up: " + Title(row);

    /// <summary>
    /// When the request may have reached the server, retrying could save twice, so the manager is
    /// told to reload rather than try again.
    /// </summary>
    public static string? FollowUpFailure(Exception ex) =>
        ex.MayHaveLanded()
            ? $"It may have been saved. {ex.ToClause()} Reload the To do list{ex.LookWhen()} to see whether it has gone."
            : "It was not saved. " + ex.ToUserMessage();
}

/// After a row has been left waiting, the next row is asked about instead; it comes round again
/// once the wait has run out.
public sealed class UrgentTurns
{
    /// <summary>
    /// Keys are compared ordinally and kept for the life of this instance; nothing is ever removed.
    /// </summary>
    private readonly Dictionary<string, DateTime> _putOff = new(StringComparer.Ordinal);

    /// <summary>
    /// Rows are asked in list order; a put-off row is skipped until fifteen minutes have passed,
    /// e.g. put off at 10:00, asked again from 10:15. Null when every row is waiting.
    /// </summary>
    public ToDoListRow? Current(IReadOnlyList<ToDoListRow> urgent, DateTime now) =>
        urgent.FirstOrDefault(r => !_putOff.TryGetValue(r.Key, out var off) || now - off >= UrgentToDoListRows.AsksAgainAfter);

    /// <summary>
    /// Putting off the same row again restarts its wait from now.
    /// </summary>
    public void PutOff(ToDoListRow row, DateTime now) => _putOff[row.Key] = now;
}
