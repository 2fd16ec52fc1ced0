using System.Text.Json;
using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Payroll;

namespace Raldalio.Core.Roster;

/// <summary>
/// The logic the review screen and the manager's calendar share. One copy, here,
/// so the two screens cannot disagree about what a colour or a menu item means.
/// The views own pixels and words; this owns every decision.
/// </summary>
public static class ReviewRules
{
    // ---------------------------------------------------------- exception type

    /// <summary>
    /// A code to the words the review shows for it.
    /// </summary>
    public static string TypeOf(ShiftException code) => code switch
    {
        ShiftException.Reopened                => "Reopened",
        ShiftException.LateIn                  => "Late check-in",
        ShiftException.EarlyOut                => "Early check-out",
        ShiftException.NoGpsIn
            or ShiftException.NoGpsOut         => "Location uncertain",
        ShiftException.FarIn
            or ShiftException.FarOut           => "Away from the place",
        ShiftException.EarlyFinishReason       => "Early finish",
        ShiftException.LateOut                 => "Late check-out",
        ShiftException.NoAttendance            => "No check-in or check-out",
        ShiftException.NoCheckIn               => "No check-in",
        ShiftException.NoCheckOut              => "No check-out",
        ShiftException.AttendedDespiteOutcome  => "Checked in to a shift not going ahead",
        ShiftException.Unrostered              => "Unrostered",
        ShiftException.MockLocation            => "Mock location",
        ShiftException.EarlyIn                 => "Early check-in",
        ShiftException.ClockUnverified         => "Time not checked",
        ShiftException.MedicationNotTaken      => "Medication not confirmed",
        ShiftException.RoutineMissed           => "Routine missed",
        ShiftException.MustDoMissed            => "Must do routine missed",
        _                                      => "Other",
    };

    /// <summary>
    /// A code that informs without asking anything of the manager.
    /// </summary>
    public static bool InformsOnly(ShiftException code) => code is
        ShiftException.EarlyIn or ShiftException.ClockUnverified or
        ShiftException.RoutineMissed;

    // ------------------------------------------------------------- suggestion

    /// <summary>
    /// A suggestion the manager must actively confirm; the shift stays untouched
    /// until then.
    /// </summary>
    public sealed record Suggestion(SuggestionKind Kind, DateTime? CutAt)
    {
        /// <summary>
        /// Any kind other than AsPlanned reads as paying to the check-out.
        /// </summary>
        public string Label => Kind == SuggestionKind.AsPlanned ? "Pay as planned" : "Pay to check-out";
    }

    /// <summary>
    /// The values start at 1, so a default zero is not a valid kind.
    /// </summary>
    public enum SuggestionKind : byte { AsPlanned = 1, ToCheckOut = 2 }

    /// <summary>
    /// What to suggest, given the codes on the entry and where the check-out was.
    /// An entry checked in to a shift that was not going ahead gets no suggestion.
    ///
    /// Null means say nothing.
    /// </summary>
    public static Suggestion? Suggest(IReadOnlyCollection<ShiftException> codes,
        DateTime start, DateTime end, DateTime? outAt, bool pinDoubtful)
    {
        // Checked in to a shift not going ahead needs the manager's own call, so it wins over
        // every other code.
        if (codes.Contains(ShiftException.AttendedDespiteOutcome)) return null;

        // Late check-in, missing check-in and unconfirmed medication count here as things to
        // remember rather than decide. A doubtful pin also makes the far or no-location check-out
        // code rememberable.
        bool InformsOnlyOrRemember(ShiftException c) =>
            c is ShiftException.LateIn or ShiftException.NoAttendance
                or ShiftException.NoCheckIn or ShiftException.MedicationNotTaken
               || InformsOnly(c)
               || (pinDoubtful && c is ShiftException.NoGpsOut or ShiftException.FarOut);

        // Nothing to decide at all: pay as planned, once there is a check-out.
        if (codes.All(InformsOnly))
            return outAt is not null ? new Suggestion(SuggestionKind.AsPlanned, null) : null;

        // An early check-in turns the suggestion into a cut at the check-out. Paying as planned
        // would pay the early minutes and the unworked tail alike.
        if (codes.Contains(ShiftException.EarlyIn))
        {
            // A round cut is only calculable when nothing else is owed a decision
            // and the shift reached a check-out that was actually recorded.
            if (!codes.All(c => c == ShiftException.EarlyOut || InformsOnlyOrRemember(c)) ||
                outAt is not { } at)
                return null;

            var cut = CheckOutCut(start, end, at);
            return cut is null ? null : new Suggestion(SuggestionKind.ToCheckOut, cut);
        }

        // Any code outside the rememberable set needs a decision, so nothing is suggested.
        if (!codes.All(InformsOnlyOrRemember)) return null;

        return new Suggestion(SuggestionKind.AsPlanned, null);
    }

    /// <summary>
    /// The honest round check-out: the whole 15-minute rounds worked, no further. Null
    /// when no whole round was worked or the rounds reach the end of the shift.
    /// </summary>
    public static DateTime? CheckOutCut(DateTime start, DateTime end, DateTime outAt)
    {
        // The tiny epsilon keeps a check-out that lands exactly on a round boundary from losing
        // that round to floating-point error. For example, start 09:00 and check-out 10:07 gives
        // 67 minutes, which floors to 4 rounds and a cut at 10:00.
        int rounds = (int)Math.Floor((outAt - start).TotalMinutes / 15 + 1e-9);
        if (rounds < 1) return null;
        var cut = start.AddMinutes(rounds * 15);
        // A cut at or past the planned end is no cut at all, so the suggestion falls away rather
        // than paying beyond the plan.
        return cut >= end ? null : cut;
    }

    /// <remarks>
    /// Doubtful only with enough taps to judge by AND most of them pinned as far away.
    /// </remarks>
    public static bool PinDoubtful(int farTaps, int allTaps) =>
        allTaps >= PinEvidenceTaps && farTaps * 2 > allTaps;

    /// <summary>How many taps there must be before how many were "far" means anything at all.</summary>
    public const int PinEvidenceTaps = 5;

    // -------------------------------------------------------------- fortnights

    /// <summary>Where a fortnight stands. Nothing in the data says this; the dates and fence do.</summary>
    public enum PayRunState : byte
    {
        /// <summary>
        /// The numbers are fixed from 1, so a stored or zero value is never mistaken for a state.
        /// </summary>
        NotWorkedYet = 1,
        Open = 2,
        PayStarted = 3,
        Closing = 4,
        Closed = PayStarted,
        FileMade = 6,
        // The names the timesheet chips go by.
        Approved = PayStarted,
        Finalised = Closed,
        Pending = NotWorkedYet,
    }

    /// <param name="fence">The database's next payroll decision, from
    /// Entities.payroll_fortnight_fence(). Null when there is none at all (pay not
    /// configured), in which case no fortnight is treated as paid.</param>
    public static PayRunState StateOf(PayFortnight f, DateTime today, DateTime? fence)
    {
        // A fortnight ending at or before the fence belongs to a run.
        if (fence is { } d && f.End.Date <= d.Date) return PayRunState.PayStarted;

        // The fence is checked first, so a fortnight already in a run is paid even when it lies in
        // the future.
        if (f.Start.Date > today.Date) return PayRunState.NotWorkedYet;
        // A fortnight that has ended but not reached a run is closing.
        if (f.End.Date < today.Date) return PayRunState.Closing;
        // Today falls within the fortnight, with both ends inclusive.
        return PayRunState.Open;
    }

    /// <summary>Whether a fortnight in this state takes the decision fields.</summary>
    public static bool TakesDecisions(PayRunState s) => s is PayRunState.Open or PayRunState.Closing;

    /// <summary>
    /// Anything not listed, including NotWorkedYet, shows as not worked yet.
    /// </summary>
    public static string Words(PayRunState s) => s switch
    {
        PayRunState.PayStarted => "Pay period closed",
        PayRunState.Open       => "Open",
        PayRunState.Closing    => "Closing",
        _                      => "Not worked yet",
    };

    // ----------------------------------------------------------- attendance

    /// <param name="workerId">whose events are these; withdrawals and the
    /// event order are both per worker.</param>
    /// <param name="checksIn">whether the shift expects a check-in at all; without
    /// one the shift is never marked missed.</param>
    public static LiveAttendance Live(DateTime start, DateTime end, DateTime now, int workerId,
        bool checksIn, IEnumerable<ApptAttendanceEvent> events,
        int missedAfterMinutes = MissedAfterMinutes)
    {
        // Events for other workers are ignored. Their withdrawals cannot cancel this worker's
        // events.
        var mine = events.Where(e => e.WorkerId == workerId).ToList();
        var withdrawn = mine.Where(e => e.Kind == AttendanceKind.Withdraw)
            .Select(e => Text(e.Payload, "withdraws")).OfType<string>().ToHashSet();
        // Withdrawn events are dropped before ordering. A withdrawal that names an unknown id
        // changes nothing.
        var stateful = mine.Where(e => !withdrawn.Contains(e.EventId))
            .OrderBy(AttendanceRules.Attendance.TimeOf).ToList();
        // Once the worker has arrived or departed, the live prediction has nothing left to say.
        if (stateful.Any(e => e.Kind is AttendanceKind.CheckIn or AttendanceKind.CheckOut))
            return LiveAttendance.None;

        if (stateful.Any(e => e.Kind == AttendanceKind.CannotCome))
            return new LiveAttendance(false, true, null);

        // Only the latest running-late event with a readable ETA counts; later unreadable ones do
        // not erase an earlier ETA.
        var runningLate = stateful.Where(e => e.Kind == AttendanceKind.RunningLate)
            .Select(e => Eta(e, start)).LastOrDefault(t => t is not null);

        // A running-late event moves the missed threshold from the start to the announced arrival.
        // With start 09:00, an ETA of 09:20 and 30 minutes, missed comes at 09:50.
        bool missed = checksIn && now >= (runningLate ?? start).AddMinutes(missedAfterMinutes);
        // The arrival time is shown only while the shift is still live and not already missed.
        return new LiveAttendance(missed, false, missed || now >= end ? null : runningLate);
    }

    /// <summary>Minutes after the start (or the announced arrival) before a shift counts as missed.</summary>
    public const int MissedAfterMinutes = 30;

    private static DateTime? Eta(ApptAttendanceEvent e, DateTime start)
    {
        // A minute count is read first because it is relative to the event itself and cannot land
        // on the wrong day.
        int? minutes = Number(e.Payload, "etaMinutes");
        if (minutes is { } unambiguous)
            return AttendanceRules.Attendance.TimeOf(e).AddMinutes(unambiguous);

        if (Text(e.Payload, "eta") is not { } text) return null;
        if (TimeSpan.TryParseExact(text, ["hh\\:mm", "h\\:mm"],
                System.Globalization.CultureInfo.InvariantCulture, out var clock))
        {
            var onShift = start.Date + clock;
            // A clock time more than an hour before the start is taken as the next day. For a
            // 23:00 start, an ETA of 00:15 becomes 00:15 the following day.
            return onShift < start.AddHours(-1) ? onShift.AddDays(1) : onShift;
        }

        // Any other text is tried as a full date and time, read with the invariant culture.
        return DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var at) ? at : null;
    }

    private static string? Text(string? json, string key) =>
        Property(json, key, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : null;

    private static int? Number(string? json, string key) =>
        Property(json, key, out var e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out var n)
            ? n : null;

    private static bool Property(string? json, string key, out JsonElement value)
    {
        value = default;
        if (string.IsNullOrWhiteSpace(json)) return false;
        try
        {
            using var doc = JsonDocument.Parse(json);
            // The value is cloned because the document is disposed on leaving this method.
            // Anything other than a JSON object, and any malformed JSON, reads as absent.
            return doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty(key, out value)
                && (value = value.Clone()).ValueKind != JsonValueKind.Undefined;
        }
        catch (JsonException) { return false; }
    }

    /// <summary>
    /// A date with no event (or nothing recorded against it yet) shows nothing
    /// rather than a face that was never decided.
    /// </summary>
    public sealed record LiveAttendance(bool Missed, bool CannotCome, DateTime? ArrivingAt)
    {
        public static readonly LiveAttendance None = new(false, false, null);
    }

    /// <summary>
    /// The order the review lists exception types in, then Other.
    /// </summary>
    public static readonly IReadOnlyList<string> TypeOrder =
        [..new[]
            {
                ShiftException.Reopened,
                ShiftException.MustDoMissed,
                ShiftException.LateIn,
                ShiftException.EarlyOut,
                ShiftException.NoGpsIn,
                ShiftException.FarIn,
                ShiftException.MockLocation,
                ShiftException.EarlyFinishReason,
                ShiftException.LateOut,
                ShiftException.NoAttendance,
                ShiftException.NoCheckIn,
                ShiftException.NoCheckOut,
                ShiftException.AttendedDespiteOutcome,

                ShiftException.Unrostered,
                ShiftException.EarlyIn,
                ShiftException.ClockUnverified,
                ShiftException.MedicationNotTaken,
                ShiftException.RoutineMissed,
            }.Select(TypeOf), "Other"];
}
