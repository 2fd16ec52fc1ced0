using Raldalio.Application.DTOs.Manager;
using Raldalio.Client.Appointments;
using Raldalio.Client.Funding;
using EvtaRel.UI.Manager;

namespace EvtaRel.UI.Appointments.Supervision;

/// <summary>
/// The to-do list's view of a supervision: the one thing the signed-in worker last needs to do
/// about one (tap I'm here, say whether it happened, or the action it left). None of this asks
/// the server anything.
/// </summary>
public static class SupervisionToDoListRows
{
    /// <summary>Nothing has been tapped yet: the body opens I'm here.</summary>
    public const string Tap = "Tap I'm here";

    /// <summary>I'm here has been tapped and it waits for the other one to start it.</summary>
    public const string Starting = "Waiting to start";

    /// <summary>Started and still open.</summary>
    public const string On = "Supervision on";

    /// <summary>The other one has not tapped I'm here yet.</summary>
    public const string Waiting = "Waiting for I'm here";

    /// <summary>The other person is waiting with I'm here already tapped: the only row that pops up.</summary>
    public const string Arrived = "Here for supervision";

    /// <summary>Times up and nobody finished it: finishing it is what sends the notes and the claim.</summary>
    public const string ToFinish = "Supervision to finish";

    /// <summary>Times up, and the other one never tapped I'm here.</summary>
    public const string NotTapped = "Supervision not tapped";

    /// <summary>I'm here was tapped, and then times up with it still never started.</summary>
    public const string NotStarted = "Supervision not started";

    /// <summary>Supervision coordination: the supervision left something to do.</summary>
    public const string Action = "Supervision action";

    /// <summary>Supervision coordination: the clients talked about had no hours left for it, so that time is paid and not claimed: for the supervisor.</summary>
    public const string NoRoom = "Not enough room for coordination";
    /// <summary>
    /// The tile heading for supervision rows on the to-do list.
    /// </summary>
    public const string Tile = "Supervisions";

    /// <summary>The supervision is held by phone.</summary>
    private const string ByPhone = "By phone";
    /// <summary>
    /// Where-labels for rows that aren't arrivals: roster for session rows, supervision for
    /// actions.
    /// </summary>
    private const string FromTheRoster = "Your roster";
    private const string FromTheSupervision = "Your supervision";

    /// <summary>
    /// Null is false rather than thrown, since a dictionary lookup on a null key throws.
    /// </summary>
    public static bool IsKind(string kind) => kind is not null && WhatOfKind.ContainsKey(kind);
    /// <summary>
    /// Each what string once; WhatOfKind maps every kind onto one of these.
    /// </summary>
    public static readonly string[] Whats =
    [
        Tap, Arrived, Starting, NotTapped, NotStarted, ToFinish, Action, NoRoom, On, Waiting
    ];

    /// <summary>
    /// Ordinal, so kinds match exactly and case counts.
    /// </summary>
    private static readonly Dictionary<string, string> WhatOfKind = new(StringComparer.Ordinal)
    {
        ["supervisionhere"] = Tap,
        ["supervisionstarting"] = Starting,
        ["supervisionon"] = On,
        ["supervisionwaiting"] = Waiting,
        ["supervisionarrived"] = Arrived,
        ["supervisiontofinish"] = ToFinish,
        ["supervisionnottapped"] = NotTapped,
        ["supervisionnotstarted"] = NotStarted,
        ["supervisionaction"] = Action,
        ["supervisionnoroom"] = NoRoom,
    };

    /// <summary>
    /// The length of time an arrival row is treated as able to pop up.
    /// </summary>
    public static readonly TimeSpan PopsUpFor = TimeSpan.FromMinutes(30);

    public static bool IsWhat(string what) => what is not null && Whats.Contains(what);

    /// <summary>
    /// The rows whose state moves on while the worker watches: started, waiting for the other to
    /// tap, or waiting for them to start.
    /// </summary>
    public static bool Follows(string what) => what is On or Waiting or Starting;

    /// <summary>
    /// Rows about a supervision still running now, as against the timed-out and coordination rows.
    /// </summary>
    public static bool IsNow(string what) => what is Tap or Starting or On or Waiting or Arrived;

    /// <summary>The only row that pops up.</summary>
    public static bool PopsUp(ToDoListRow row) => row.What == Arrived;

    /// <summary>
    /// The supervision a row is about, from its route (/appointments/supervision/{key}?page=N);
    /// null when the route is not a supervision's or carries no key.
    /// </summary>
    public static string? SupervisionOf(ToDoListRow row)
    {
        if (!row.Route.StartsWith("/appointments/supervision/", StringComparison.Ordinal)) return null;
        // The key is cut off at the first ? or # so the page query never joins it, then unescaped;
        // a bare prefix with nothing after gives null, never an empty key.
        var key = Uri.UnescapeDataString(row.Route["/appointments/supervision/".Length..].Split('?', '#')[0]);
        return key.Length > 0 ? key : null;
    }

    public static string ArrivalTitle(ToDoListRow row) => $"{SupervisionView.First(row.Client)} is here for supervision";
    public static string ArrivalText(ToDoListRow row, DateTime today) =>
        $"{row.Client} tapped I'm here at {At(row.Since, today)} and is waiting for you."
        + (row.RecordSub == ByPhone ? " This supervision is by phone." : "");

    /// <summary>The words the notification prints when someone is here for supervision.</summary>
    public static readonly (string Title, string Body) ArrivedAlert = ("Someone is here for supervision", "Open Raldalio to start the supervision");

    /// <summary>
    /// Only Tap, Arrived and Action have notification words; any other row, or none, gives null and
    /// so sends no notification.
    /// </summary>
    public static (string Title, string Body)? AlertWords(ToDoListRow? only) => only?.What switch
    {
        Tap => ("Time for your supervision", "Open Raldalio to tap I'm here"),
        Arrived => ArrivedAlert,
        Action => ("You have an action from supervision", "Open Raldalio to see it"),
        _ => null,
    };

    public static ToDoListRow From(ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // Throws KeyNotFoundException for a kind not in the table, so callers are expected to
        // check IsKind first.
        var what = WhatOfKind[dto.Kind];
        if (what == Action) return FromAction(dto, today, age);
        if (what == NoRoom) return FromNoRoom(dto, today, age);

        // A missing visit key becomes empty rather than null, so the key string and the page route
        // still build.
        var key = dto.VisitKey ?? string.Empty;
        // Missing visit times fall back to when the row was submitted, and a missing end collapses
        // onto the start, so the time always has a value.
        var start = dto.VisitStart ?? dto.SubmittedOn;
        var end = dto.VisitEnd ?? start;
        var slotStart = dto.VisitSlotFrom ?? dto.SubmittedOn;
        var who = string.IsNullOrWhiteSpace(dto.ClientName) ? "Someone" : dto.ClientName;
        var arrived = what == Arrived;

        return new(
            Key: arrived ? $"{dto.Kind}:{key}:{dto.ClientId}" : $"{dto.Kind}:{key}",
            What: what, ClientId: dto.ClientId, Client: who, Team: string.Empty, TeamIds: [],
            Record: ToDoListRows.VisitWhen(start, end, today),
            RecordSub: string.IsNullOrWhiteSpace(dto.ServiceName) ? null : dto.ServiceName,
            Who: arrived ? who : FromTheRoster,
            Since: slotStart,
            SinceLabel: FundingText.Stamp(slotStart),
            Why: Why(what, who, dto.VisitExpiresAt, today),
            AgeDays: age,
            AgeLabel: ToDoListRows.AgeLabel(age, arrived),
            Urgent: arrived,
            Route: SupervisionView.PageOf(key),
            null, null, "Staff", null, true, slotStart,
            null, null, null, null, null, dto.VisitExpiresAt,
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
    }

    /// <summary>The row for an action a supervision left: only one thing to do about it.</summary>
    private static ToDoListRow FromAction(ManagerToDoListRowDto dto, DateTime today, int age)
    {
        var who = string.IsNullOrWhiteSpace(dto.ClientName) ? "Someone" : dto.ClientName;
        var started = (dto.VisitStart ?? dto.SubmittedOn).Date;
        DateTime? due = dto.EndsOn is { } d ? d.Date : null;
        // An action due today already counts as overdue: it pops up and its age label is marked,
        // the same as one past its date.
        var overdue = due is { } day && day <= today.Date;
        // When the submitter is the person named on the row, the wording says it came from your
        // supervision with them rather than theirs.
        var mine = dto.SubmittedById == dto.ClientId;
        return new ToDoListRow(
            Key: $"{dto.Kind}:{dto.SupervisionNoteId}",
            What: Action, ClientId: dto.ClientId, Client: who, Team: string.Empty, TeamIds: [],
            Record: string.IsNullOrWhiteSpace(dto.ServiceName) ? "An action" : dto.ServiceName,
            RecordSub: ActionDue(due, today),
            Who: FromTheSupervision,
            Since: dto.SubmittedOn,
            SinceLabel: FundingText.Stamp(dto.SubmittedOn),
            Why: (mine ? $"From your supervision with {SupervisionView.First(who)}" : $"From {SupervisionView.First(who)}'s supervision")
                + $", {SupervisionView.Day(started)} · it comes back at the next one",
            AgeDays: age,
            AgeLabel: ToDoListRows.AgeLabel(age, overdue),
            Urgent: overdue,
            Route: SupervisionView.PageOf(dto.VisitKey ?? string.Empty),
            null, null, "Staff", null, true, dto.SubmittedOn,
            null, null, null, null, null, null,
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
    }

    /// <summary>
    /// The row for a supervision whose clients had no hours left for it: that time is paid and
    /// not claimed.
    /// </summary>
    private static ToDoListRow FromNoRoom(ManagerToDoListRowDto dto, DateTime today, int age)
    {
        var who = string.IsNullOrWhiteSpace(dto.ClientName) ? "Someone" : dto.ClientName;
        // A blank submitter name falls back to generic wording so the sentence still reads.
        var supervisor = string.IsNullOrWhiteSpace(dto.SubmittedByName) ? "Their supervisor" : dto.SubmittedByName;
        var day = (dto.VisitStart ?? dto.SubmittedOn).Date;
        return new ToDoListRow(
            Key: $"{dto.Kind}:{dto.VisitKey}",
            What: NoRoom, ClientId: dto.ClientId, Client: who, Team: string.Empty, TeamIds: [],
            Record: $"Supervision {SupervisionView.Day(day)}",
            RecordSub: string.IsNullOrWhiteSpace(dto.ServiceName) ? null : dto.ServiceName,
            Who: supervisor,
            Since: dto.SubmittedOn,
            SinceLabel: FundingText.Stamp(dto.SubmittedOn),
            Why: $"{SupervisionView.First(supervisor)} supervised {SupervisionView.First(who)}, and the clients talked about had no hours left for all of it: that time is paid and not claimed",
            AgeDays: age,
            AgeLabel: ToDoListRows.AgeLabel(age, false),
            Urgent: false,
            Route: SupervisionView.PageOf(dto.VisitKey ?? string.Empty),
            null, null, "Staff", null, true, dto.SubmittedOn,
            null, null, null, null, null, null,
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
    }

    /// <summary>When an action is due; null when it has no date.</summary>
    public static string ActionDue(DateTime? due, DateTime today) =>
        due is not { } date ? null!
        : date.Date == today.Date ? "Due today"
        : date.Date < today.Date ? $"Was due {SupervisionView.Day(date)}"
        : $"By {SupervisionView.Day(date)}";

    /// <summary>
    /// Kinds with no wording here, Action and NoRoom, get an empty string; those rows build their
    /// own Why.
    /// </summary>
    public static string Why(string what, string other, DateTime? closes, DateTime today)
    {
        var them = SupervisionView.First(other);
        // The closing time shows only the clock when it falls today and adds the day otherwise,
        // for example a close tomorrow at 5pm prints both.
        var until = closes is { } t ? $" until {At(t, today)}" : "";
        return what switch
        {
            Tap => $"I'm here is open{until}",
            Starting => $"Waiting for {them} to start it{(closes is null ? "" : $" · changes close at {At(closes.Value, today)}")}",
            On => $"With {them}{(closes is null ? "" : $" · changes close at {At(closes.Value, today)}")}",
            Waiting => $"{them} has not tapped I'm here{(closes is null ? "" : $" · open until {At(closes.Value, today)}")}",
            Arrived => $"{them} tapped I'm here · start it when you are ready{(closes is null ? "" : $" · changes close at {At(closes.Value, today)}")}",
            ToFinish => "Changes have closed · finish it to send your notes and the claim",
            NotTapped => $"{them} did not tap I'm here · say whether it happened",
            NotStarted => $"{them} tapped I'm here, but it was never started · say whether it happened",
            _ => string.Empty,
        };
    }

    private static string At(DateTime t, DateTime today) =>
        t.Date == today.Date
            ? SupervisionView.Clock(t)
            : $"{SupervisionView.Clock(t)} {SupervisionView.Day(t)}";
}
