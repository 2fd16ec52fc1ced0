using System.Globalization;
using Raldalio.Core.Roster;

namespace Raldalio.Core;

/// <summary>
/// The things Raldalio can tell you about, and what each one looks like.
///
/// A kind is a short stable string — it is stored on a bell and on a mute row, and renaming one strands
/// history, so once it has shipped it keeps its spelling. The words are built here, from facts the reader
/// has already been allowed to see. Pure and dependency-free.
/// </summary>
public static class NotificationKinds
{
    /// <summary>
    /// Each value is stored on a bell and on a mute row and compared ordinally, so changing the
    /// spelling or case of one makes its old rows unmatched by IsKnown, IsOn and Clean.
    /// </summary>
    public const string StaffAdded = "staffAdded";
    public const string FormFiled = "formFiled";
    public const string Birthday = "birthday";
    public const string DetailsChanged = "detailsChanged";
    public const string ServiceChanged = "serviceChanged";
    public const string ExitCompleted = "exitCompleted";
    public const string PlanSentToNasc = "planSentToNasc";
    public const string JournalStraightOn = "journalStraightOn";
    public const string FormDecided = "formDecided";
    public const string FormWaiting = "formWaiting";
    public const string CoverAsked = "coverAsked";
    public const string CoverOffered = "coverOffered";
    public const string CoverDecided = "coverDecided";
    public const string EarlyFinish = "earlyFinish";
    public const string MissedCheckIn = "missedCheckIn";
    public const string CannotCome = "cannotCome";
    public const string RunningLate = "runningLate";
    public const string ShiftChanged = "shiftChanged";
    public const string AppointmentChanged = "appointmentChanged";
    public const string ClaimReviewed = "claimReviewed";
    public const string PlanChanged = "planChanged";
    public const string FeedbackAnswered = "feedbackAnswered";
    public const string VisitorArrived = "visitorArrived";
    public const string VisitorStillIn = "visitorStillIn";
    public const string PharmacyRequest = "pharmacyRequest";
    public const string MailMessage = "mailMessage";
    /// <summary>
    /// Not a kind: this is the name messages go under, and it is not in All, so it can never be
    /// muted or pass IsKnown.
    /// </summary>
    public const string MailSubject = "Skywire";
    public const string MedicineNotGiven = "medicineNotGiven";

    /// <summary>A pharmacy is asking for an account.</summary>
    public static string PharmacyRequestLine(string person) => person.Trim() + " asked for a pharmacy account";

    /// <summary>The bell subject: the role they asked for, and which pharmacy.</summary>
    public static string PharmacyRequestSubject(string role, string pharmacy) =>
        role + " at " + pharmacy.Trim() + " · Approve or decline it in Residential";

    /// <summary>A new message on a thread you are on, with the writer's name, or "Someone" when there is none.</summary>
    public static string MailWroteLine(string? writer) =>
        (writer is { Length: > 0 } ? writer : "Someone") + " wrote on a thread you are on";

    /// <summary>Who added the reader to a thread, or "Someone" when there is none.</summary>
    public static string MailAddedLine(string? adder) =>
        (adder is { Length: > 0 } ? adder : "Someone") + " added you to a thread";

    /// <summary>What staff are told about.</summary>
    public static IReadOnlyList<string> StaffKinds { get; } =
    [
        StaffAdded, FormFiled, Birthday, DetailsChanged, ServiceChanged, ExitCompleted, PlanSentToNasc,
        JournalStraightOn, FormDecided, FormWaiting, CoverAsked, CoverOffered, CoverDecided, EarlyFinish, MissedCheckIn,
        CannotCome, RunningLate, ShiftChanged, VisitorArrived, VisitorStillIn, PharmacyRequest, MailMessage,
        MedicineNotGiven,
    ];

    /// <summary>What the client is told about.</summary>
    public static IReadOnlyList<string> ClientKinds { get; } = [AppointmentChanged, ClaimReviewed, PlanChanged];

    /// <summary>Told about whoever the bell is about, whatever else they are — staff or client.</summary>
    public static IReadOnlyList<string> EveryoneKinds { get; } = [FeedbackAnswered];

    /// <summary>Every kind Raldalio knows — what the settings page offers to turn off.</summary>
    public static IReadOnlyList<string> All { get; } = [.. StaffKinds, .. ClientKinds, .. EveryoneKinds];

    /// <summary>The kinds one kind of person can be told about, and could be muted for.</summary>
    public static IReadOnlyList<string> GroupFor(bool client) =>
        client ? ClientGroup : StaffGroup;

    /// <summary>
    /// Built once from the public lists above, so the field initialisers must stay after
    /// StaffKinds, ClientKinds and EveryoneKinds; static fields initialise in text order, and
    /// moving these higher would spread null lists.
    /// </summary>
    private static readonly IReadOnlyList<string> StaffGroup = [.. StaffKinds, .. EveryoneKinds];
    private static readonly IReadOnlyList<string> ClientGroup = [.. ClientKinds, .. EveryoneKinds];

    /// <summary>How many days a bell is kept.</summary>
    public const int KeepDays = 30;

    /// <summary>"&lt;person&gt; joined &lt;team&gt;".</summary>
    public static string JoinedLine(string person, string team) => $"{person} joined {team}";

    /// <summary>"Staff member added · added by &lt;name&gt;", or just what was added when nobody is named.</summary>
    public static string JoinedSubject(string what, string? addedBy) =>
        addedBy is { Length: > 0 } ? $"{what} · added by {addedBy}" : what;

    /// <summary>"&lt;author&gt; filed a transport request".</summary>
    public static string FiledLine(string author, string formName)
    {
        // The form name is lower-cased to sit mid-sentence, and takes "an" before a vowel.
        var noun = formName.Trim().ToLowerInvariant();
        // Only the first letter is checked, so "hour" takes "a" and "user" takes "an"; an empty or
        // all-space form name gives "a" followed by nothing.
        var article = noun.Length > 0 && "aeiou".Contains(noun[0]) ? "an" : "a";
        return $"{author} filed {article} {noun}";
    }

    /// <summary>"About &lt;client&gt; · &lt;team&gt;".</summary>
    public static string FiledSubject(string client, string team) => $"About {client} · {team}";

    /// <summary>"&lt;decider&gt; declined your cancellation" / "&lt;decider&gt; approved your transport request".</summary>
    public static string DecidedLine(string decider, string formName, bool declined) =>
        $"{decider} {(declined ? "declined" : "approved")} your {formName.Trim().ToLowerInvariant()}";

    /// <summary>"&lt;decider&gt; declined ending your leave early", or ending the leave early for a named person.</summary>
    public static string EndEarlyLine(string decider, string? forWhom, bool declined) =>
        $"{decider} {(declined ? "declined" : "approved")} ending " +
        (forWhom is null ? "your leave early" : "the leave early for " + forWhom);

    /// <summary>"&lt;decider&gt; declined cancelling your transport request", or the form from a named person.</summary>
    public static string CancelDeclinedLine(string decider, string formName, string? forWhom)
    {
        // A null name is "your" form, which reads as the reader's own; any non-null name, even an
        // empty one, switches to "the form from".
        var noun = formName.Trim().ToLowerInvariant();
        return $"{decider} declined cancelling " + (forWhom is null ? "your " + noun : "the " + noun + " from " + forWhom);
    }

    /// <summary>"A transport request is waiting on you", with "An" before a vowel.</summary>
    public static string WaitingLine(string formName)
    {
        // Same article rule as FiledLine, capitalised because it opens the sentence.
        var noun = formName.Trim().ToLowerInvariant();
        return (noun.Length > 0 && "aeiou".Contains(noun[0]) ? "An" : "A") + " " + noun + " is waiting on you";
    }

    /// <summary>"Transport request: Transport approved".</summary>
    public static string DoneLine(string formName, string outcome) => formName.Trim() + ": " + outcome.Trim();

    /// <summary>The reference, then who it is about: "&lt;reference&gt; · About &lt;client&gt;".</summary>
    public static string DecidedSubject(string reference, string? client) =>
        string.Join(" · ", new[] { reference, client is { Length: > 0 } ? "About " + client : null }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

    // ── arrived at reception (Sign In and Out) ────────────────────────

    /// <summary>"&lt;visitor&gt; is here to see you".</summary>
    public static string VisitorArrivedLine(string visitor) => visitor + " is here to see you";

    /// <summary>
    /// Null or empty company drops the "From" part altogether rather than saying "From  · at
    /// reception".
    /// </summary>
    public static string VisitorArrivedSubject(string? company) =>
        company is { Length: > 0 } ? $"From {company} · at reception" : "At reception";

    /// <summary>The page a tap lands on, carrying which arrival.</summary>
    public static string VisitorArrivedRoute(int entryId) => $"/visitors/arrived/{entryId}";

    /// <summary>The entry a route names; <c>null</c> for the bare book and for anything not ours.</summary>
    public static int? VisitorArrivedEntry(string? route) =>
        route is not null
        && route.StartsWith("/visitors/arrived/", StringComparison.Ordinal)
        && int.TryParse(route["/visitors/arrived/".Length..], out var id)
            ? id
            : null;

    /// <summary>One line saying who is still signed in, or how many.</summary>
    public static string VisitorStillInLine(string? visitor, int count) =>
        visitor is { Length: > 0 } ? visitor + " is still signed in" :
        count == 1 ? "1 person is still signed in" : count + " people are still signed in";

    /// <summary>
    /// Said for one visitor or many, which is why it says "them".
    /// </summary>
    public static string VisitorStillInSubject(string office) => "At " + office + " · sign them out if they have left";

    /// <summary>"It is &lt;person&gt;'s birthday today".</summary>
    public static string BirthdayLine(string person) => "It is " + person + "'s birthday today";

    /// <summary>"Your feedback has an answer", or the count when several of one person's reports have been answered.</summary>
    public static string FeedbackAnsweredLine(int count) =>
        count > 1 ? $"{count} of your feedback reports have answers" : "Your feedback has an answer";

    /// <summary>"&lt;heading&gt; and 1 more".</summary>
    public static string FeedbackAnsweredSubject(string heading, int others) =>
        others > 0 ? $"{heading} and {others} more" : heading;

    /// <summary>
    /// The word given first, then the team, e.g. "Birthday · Care Team".
    /// </summary>
    public static string BirthdaySubject(string what, string team) => what + " · " + team;

    /// <summary>"&lt;actor&gt; changed &lt;person&gt;'s details", or "Someone" when nobody is named.</summary>
    public static string DetailsChangedLine(string? actor, string person) => (actor ?? "Someone") + " changed " + person + "'s details";

    /// <summary>
    /// Which details changed: one is said by its name, up to three are listed, and more are counted after
    /// the first two.
    /// </summary>
    public static string DetailsChangedSubject(IReadOnlyList<string> fields, string team)
    {
        // Repeats differing only in case are said once, keeping the first spelling met; the order
        // given is the order said.
        var distinct = fields.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // For example, four fields A, B, C, D give "A, B and 2 more"; three give "A, B and C".
        var what = distinct.Count switch
        {
            0 => "Details",
            1 => distinct[0],
            <= 3 => string.Join(", ", distinct.Take(distinct.Count - 1)) + " and " + distinct[^1],
            _ => string.Join(", ", distinct.Take(2)) + $" and {distinct.Count - 2} more",
        };
        // Only the first letter is raised. An empty first field name makes what[0] throw, so
        // callers must not pass empty names.
        return $"{char.ToUpperInvariant(what[0])}{what[1..]} · {team}";
    }

    /// <summary>"&lt;client&gt;: &lt;what changed&gt;".</summary>
    public static string ServiceChangedLine(string client, string what) => client + ": " + what;

    /// <summary>"By &lt;actor&gt; · &lt;team&gt;", or just the team when nobody said who.</summary>
    public static string ByActor(string? actor, string team) => actor is { Length: > 0 } ? "By " + actor + " · " + team : team;

    /// <summary>"&lt;client&gt;'s exit is complete".</summary>
    public static string ExitCompletedLine(string client) => client + "'s exit is complete";

    /// <summary>"Last day 20 Jul 2026 · By &lt;actor&gt; · &lt;team&gt;".</summary>
    public static string ExitCompletedSubject(DateTime lastDay, string? actor, string team) =>
        $"Last day {lastDay.ToString("d MMM yyyy", CultureInfo.InvariantCulture)} · {ByActor(actor, team)}";

    /// <summary>"&lt;client&gt;'s agreement was sent to &lt;nasc&gt;".</summary>
    public static string PlanSentLine(string client, string nasc) => client + "'s agreement was sent to " + nasc;

    /// <summary>"&lt;client&gt;: journal entry approved on sending".</summary>
    public static string JournalStraightOnLine(string client) => client + ": journal entry approved on sending";

    /// <summary>"&lt;worker&gt; checked out 18 min early", or hours and minutes past an hour.</summary>
    public static string EarlyFinishLine(string worker, int minutesEarly) =>
        $"{worker} checked out " + (minutesEarly < 60 ? $"{minutesEarly} min" : $"{minutesEarly / 60} h {minutesEarly % 60} min".Replace(" 0 min", "")) + " early";

    /// <summary>"Staff member had to leave · &lt;team&gt;" when they had to leave, otherwise the reason with a capital, or just the team.</summary>
    public static string EarlyFinishSubject(string reason, string team) =>
        AttendanceWindows.StaffLeft(reason)
            ? $"Staff member had to leave · {team}"
            : reason is { Length: > 0 } ? $"{char.ToUpperInvariant(reason[0])}{reason[1..].ToLowerInvariant()} · {team}" : team;

    /// <summary>"&lt;worker&gt; has not checked in".</summary>
    public static string MissedCheckInLine(string worker) => worker + " has not checked in";

    /// <summary>"The shift at Mon 4 Aug at 10:00 am · &lt;team&gt;".</summary>
    public static string MissedCheckInSubject(DateTime start, string team) => "The shift at " + AppointmentWhen(start) + " · " + team;

    /// <summary>"&lt;worker&gt; cannot come to a shift".</summary>
    public static string CannotComeLine(string worker) => worker + " cannot come to a shift";

    /// <summary>"You have a new shift on Mon 4 Aug at 10:00 am".</summary>
    public static string ShiftGivenLine(DateTime when) => "You have a new shift on " + AppointmentWhen(when);

    /// <summary>"Your shift on Mon 4 Aug at 10:00 am is no longer yours".</summary>
    public static string ShiftTakenLine(DateTime when) => "Your shift on " + AppointmentWhen(when) + " is no longer yours";

    /// <summary>"Your shift on 14 Aug at 10:00 am is cancelled".</summary>
    public static string ShiftCancelledLine(DateTime when) => "Your shift on " + AppointmentWhen(when) + " is cancelled";

    /// <summary>"Your shift on Mon 4 Aug at 10:00 am is removed from the roster".</summary>
    public static string ShiftRemovedLine(DateTime when) => "Your shift on " + AppointmentWhen(when) + " is removed from the roster";

    /// <summary>"&lt;worker&gt; is running late", with the time they expect to arrive when it is given.</summary>
    public static string RunningLateLine(string worker, DateTime? arriving) =>
        worker + " is running late" + (arriving is { } a
            ? $", arriving about {(a.Hour % 12 == 0 ? 12 : a.Hour % 12)}:{a.Minute.ToString("00", CultureInfo.InvariantCulture)} {(a.Hour < 12 ? "am" : "pm")}"
            : "");

    /// <summary>"Your shift on 17 May at 10:00 am is going ahead after all" — given back after it was cancelled.</summary>
    public static string ShiftBackOnLine(DateTime when) => "Your shift on " + AppointmentWhen(when) + " is going ahead after all";

    /// <summary>"Your supervision on 14 Aug at 9:00 am is called off", and pay stays as rostered.</summary>
    public static string SupervisionCalledOffLine(DateTime when) =>
        "Your supervision on " + AppointmentWhen(when) + " is called off. You are paid as rostered.";

    // ── repeating shifts ──────────────────────────────────────────────
    //
    // One line for a change to a repeating series, and not one per shift, said from the day it starts.
    public static string ShiftsGivenFromLine(DateTime from) => "A repeating shift is yours from " + ShiftDay(from);
    /// <summary>
    /// The repeating lines name only the day, never a time, because the series can hold shifts at
    /// different times.
    /// </summary>
    public static string ShiftsTakenFromLine(DateTime from) => "A repeating shift is no longer yours from " + ShiftDay(from);

    /// <summary>
    /// Like the other series lines, said once for the whole series from this day.
    /// </summary>
    public static string ShiftsCancelledFromLine(DateTime from) =>
        "A repeating shift of yours is cancelled from " + ShiftDay(from);

    /// <summary>"Your shift on 17 May at 10:00 am is now Mon 18 May at 1:00 pm until 5:00 pm, at a new place." The place said only when it changed.</summary>
    public static string ShiftMovedLine(DateTime was, DateTime? start, DateTime? end, bool newPlace)
    {
        // The old time is always said first, so the reader can tell which shift moved.
        var line = $"Your shift on {AppointmentWhen(was)}";
        // The new time is said only when both start and end are known; with either missing, the
        // line can only say the place changed.
        return start is { } s && end is { } e
            ? $"{line} is now {AppointmentWhen(s)} until {ClockWords(e)}" + (newPlace ? ", at a new place" : "")
            : line + " is at a new place";
    }

    /// <summary>
    /// Separate from ShiftsGivenFromLine: this one is for a series just made, and that one for a
    /// series handed over.
    /// </summary>
    public static string ShiftsNewFromLine(DateTime from) => "You have a new repeating shift from " + ShiftDay(from);

    /// <summary>What changes in a repeating shift from a day: its times, its days, its place.</summary>
    public static string ShiftsChangedFromLine(DateTime from, string? times, bool newDays, bool newPlace)
    {
        // The parts keep a fixed order: times, then days, then place. With none set the line stops
        // after the day.
        var parts = new List<string>();
        if (times is { Length: > 0 }) parts.Add("now " + times);
        if (newDays) parts.Add("on new days");
        if (newPlace) parts.Add("at a new place");
        return "Your repeating shift changes from " + ShiftDay(from) + (parts.Count > 0 ? ": " + string.Join(", ", parts) : "");
    }

    /// <summary>"Every shift from Mon 18 May".</summary>
    public static string SeriesScope(DateTime from) => "Every shift from " + ShiftDay(from);

    /// <summary>"This shift only" / "One-off shift" — said in the title so a one-off is not read as a change to the series.</summary>
    public static string OneShiftScope(bool repeating) => repeating ? "This shift only" : "One-off shift";

    /// <summary>The kind given, or "Your roster" when there is none.</summary>
    public static string ShiftSubject(string? kind) => string.IsNullOrWhiteSpace(kind) ? "Your roster" : kind.Trim();

    /// <summary>The scope, when there is one, before the kind.</summary>
    public static string ShiftSubject(string? kind, string? scope) =>
        string.IsNullOrEmpty(scope) ? ShiftSubject(kind) : scope + " · " + ShiftSubject(kind);

    /// <summary>"5:00 pm".</summary>
    private static string ClockWords(DateTime time)
    {
        // A 12-hour clock: hour 0 reads 12 am and hour 12 reads 12 pm, e.g. 17:05 becomes "5:05
        // pm".
        var hour = time.Hour % 12 == 0 ? 12 : time.Hour % 12;
        return hour + ":" + time.Minute.ToString("00", CultureInfo.InvariantCulture) + (time.Hour < 12 ? " am" : " pm");
    }

    /// <summary>"Mon 4 Aug", in invariant text.</summary>
    private static string ShiftDay(DateTime day) => day.ToString("ddd d MMM", CultureInfo.InvariantCulture);

    /// <summary>"Mon 4 Aug at 10:00 am".</summary>
    public static string AppointmentWhen(DateTime nz)
    {
        // Same 12-hour rule as ClockWords. The date is invariant English, so the result does not
        // depend on the server's culture.
        var hour = nz.Hour % 12 == 0 ? 12 : nz.Hour % 12;
        return nz.ToString("ddd d MMM", CultureInfo.InvariantCulture) + " at " + hour + ":" + nz.Minute.ToString("00", CultureInfo.InvariantCulture) + (nz.Hour < 12 ? " am" : " pm");
    }

    /// <summary>What happened to a client's shift: booked, moved, cancelled, or given a new support worker.</summary>
    public static string AppointmentLine(AppointmentChange change, DateTime when) => change switch
    {
        AppointmentChange.Booked => "A new shift is booked for " + AppointmentWhen(when),
        AppointmentChange.Moved => "Your shift on " + AppointmentWhen(when) + " was moved",
        AppointmentChange.Cancelled => "Your shift on " + AppointmentWhen(when) + " was cancelled",
        _ => "Your shift on " + AppointmentWhen(when) + " has a new support worker",
    };

    /// <summary>"Your shift on 28 May at 9:00 am is cancelled: &lt;reason&gt;", in the words given for the reason.</summary>
    public static string AppointmentCancelledLine(DateTime when, OpenReason? reason) =>
        "Your shift on " + AppointmentWhen(when) + " is cancelled: " + ClientCancelWords.Why(reason);

    /// <summary>"Now &lt;when&gt;" for a move, otherwise "Shifts".</summary>
    public static string AppointmentSubject(DateTime? movedTo) => movedTo is { } to ? "Now " + AppointmentWhen(to) : "Shifts";

    /// <summary>What happened to a claim — returned, declined, paid or checked — with its amount and date.</summary>
    public static string ClaimLine(ClaimOutcome outcome, decimal amount, DateTime date)
    {
        // Invariant culture keeps the amount as "1,234.50" on any server. Math.Abs drops a minus
        // sign, so a refund and a charge read the same.
        var c = CultureInfo.InvariantCulture;
        var dollars = "Your claim of $" + Math.Abs(amount).ToString("N2", c) + " for " + date.ToString("d MMM", c);
        return outcome switch
        {
            ClaimOutcome.Returned => dollars + " was returned to you",
            ClaimOutcome.Declined => dollars + " was declined",
            ClaimOutcome.Paid => dollars + " was paid",
            _ => dollars + " has been checked",
        };
    }

    /// <summary>A returned claim asks the family to open it; any other is "Funding".</summary>
    public static string ClaimSubject(ClaimOutcome outcome) =>
        outcome == ClaimOutcome.Returned ? "Open it to see what is needed" : "Funding";

    /// <summary>"Your plan was changed" — never what, and never by whom.</summary>
    public static string PlanChangedLine() => "Your plan was changed";

    /// <summary>"&lt;part&gt; · by &lt;actor&gt;", or just the part.</summary>
    public static string PlanChangedSubject(string part, string? actor) =>
        actor is { Length: > 0 } ? part + " · by " + actor : part;

    /// <summary>
    /// Whether someone's birthday falls ON <paramref name="today"/>. Feb 29 falls on 28 Feb in a year that
    /// has none, so the bell is not missed for four years out of five — the same choice a payroll makes.
    /// </summary>
    public static bool IsBirthdayOn(DateTime dateOfBirth, DateTime today)
    {
        // Years are ignored; only month and day are compared.
        if (dateOfBirth.Month == today.Month && dateOfBirth.Day == today.Day) return true;
        // Only for a 29 Feb birthday, and only on 28 Feb of a common year. In a leap year the
        // check above matches on the 29th.
        return dateOfBirth is { Month: 2, Day: 29 } && today is { Month: 2, Day: 28 } && !DateTime.IsLeapYear(today.Year);
    }

    /// <summary>
    /// Ordinal comparison, so "Birthday" is not known while "birthday" is.
    /// </summary>
    public static bool IsKnown(string? kind) => kind is not null && All.Contains(kind, StringComparer.Ordinal);

    /// <summary>Whether a kind is on, given the kinds that are muted.</summary>
    public static bool IsOn(string kind, IEnumerable<string> muted) => !muted.Contains(kind, StringComparer.Ordinal);

    /// <summary>
    /// The kinds a person has switched OFF, cleaned — only kinds that exist, and no repeats, in the order of
    /// <see cref="All"/>.
    /// </summary>
    public static List<string> Clean(IEnumerable<string>? muted)
    {
        // A null list counts as nothing muted. Unknown kinds drop out because only members of All
        // are kept.
        var set = (muted ?? Array.Empty<string>()).ToHashSet(StringComparer.Ordinal);
        return All.Where(set.Contains).ToList();
    }
}
