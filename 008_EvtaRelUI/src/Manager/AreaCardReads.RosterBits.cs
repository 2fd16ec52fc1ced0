using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Dashboard.Charts;
using Raldalio.Application.DTOs.Management;
using Raldalio.Application.Help;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Roster;
using Raldalio.Core.Offline;
using Raldalio.Core.Plan;
using Raldalio.Core.Enums;
using EvtaRel.UI.Admin;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    private static class RosterBits
    {
        /// <summary>The Monday that starts the week a day falls in, at midnight. ISO
        /// (Mon=0).</summary>
        public static DateTime Monday(DateTime day) =>
            day.Date.AddDays(-(((int)day.DayOfWeek + 6) % 7));

        /// <summary>Cancelled, whoever did it, for any reason.</summary>
        public static bool Cancelled(VisitOutcome? o) => o is
            VisitOutcome.ClientCancelled or VisitOutcome.OfficeCancelled
            or VisitOutcome.StaffCancelled or VisitOutcome.NoShow or VisitOutcome.ClientAbsent;

        /// <summary>
        /// A shift counts as live only with no leave attached, a state other than Cancelled and no
        /// cancelling outcome.
        /// </summary>
        public static bool Live(ApptShiftCardDto s) =>
            s.Leave is null && s.State != ShiftState.Cancelled && !Cancelled(s.Outcome);

        /// <summary>When, for a line on a card.</summary>
        public static string Times(DateTime start, DateTime end) =>
            $"{Day(start)}, {start:h:mmtt} to {end:h:mmtt}";

        /// <summary>Who the shift is with, for a line on a card.</summary>
        public static string? Who(ApptShiftCardDto s)
        {
            // Blank names are dropped and repeats collapsed, so two lines for the same client show
            // one name.
            var who = string.Join(", ",
                s.Clients.Select(c => c.ClientName).Where(n => !string.IsNullOrWhiteSpace(n)).Distinct());
            // With no named clients the count stands alone, e.g. "3 clients"; otherwise it is
            // appended, e.g. "Ann and 2 others".
            if (s.OtherClients > 0)
                who = who.Length == 0
                    ? Plural(s.OtherClients, "client", "clients")
                    : $"{who} and {Plural(s.OtherClients, "other", "others")}";
            // The place name is only a fallback for when no client can be named at all.
            return who.Length > 0 ? who : string.IsNullOrWhiteSpace(s.PlaceName) ? null : s.PlaceName;
        }

        /// <summary>One of today's shifts as a card row: its times, who it is with and how it
        /// stands; red when it was missed or nobody is on it.</summary>
        public static AreaRow Row(ApptShiftCardDto s, DateTime now) =>
            new(Times(s.Start, s.End),
                Join(s.Missed ? "Missed" : IsOpen(s) ? "Nobody on it" : s.WorkerName,
                     Who(s), !Live(s) ? "Cancelled" : s.End < now ? "Done" : s.Start <= now ? "Under way" : null),
                s.Missed || IsOpen(s));

        /// <summary>A day of the viewer's week: each shift's times and who it is with, or that there is none.</summary>
        public static string RosterDayLine(DateTime day, IEnumerable<ApptShiftCardDto> cards)
        {
            var on = cards.Where(s => s.Start.Date == day.Date).OrderBy(s => s.Start).ToList();
            return on.Count == 0 ? "No shifts"
                : string.Join("; ", on.Select(s => Join($"{s.Start:h:mmtt} to {s.End:h:mmtt}", s.Leave ?? Who(s), !Live(s) && s.Leave is null ? "Cancelled" : null)));
        }

        /// <summary>Two or three facts joined, leaving out what is missing.</summary>
        public static string? Join(params string?[] parts)
        {
            var kept = parts.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
            // Returns null rather than an empty string when every part is blank, so callers can
            // skip the line.
            return kept.Count == 0 ? null : string.Join(" · ", kept);
        }

        /// <summary>Whether a leave entry falls on a day.</summary>
        public static bool Covers(ApptAbsenceDto a, DateTime day) => a.Start < day.AddDays(1) && a.End > day;

        /// <summary>When a leave entry runs, e.g. "Today to 9 March".</summary>
        public static string Span(ApptAbsenceDto a, DateTime today)
        {
            // An end at exactly midnight is exclusive, so the span's last day is the day before; a
            // leave from 3 March 00:00 to 10 March 00:00 ends on 9 March. A zero-length entry
            // keeps its own day.
            var last = a.End.TimeOfDay == TimeSpan.Zero && a.End > a.Start ? a.End.Date.AddDays(-1) : a.End.Date;
            if (last <= a.Start.Date) return a.Start.Date == today ? "Today" : Day(a.Start);
            // Once a leave has begun and not yet ended, the start reads as "Today" rather than its
            // past date.
            var from = a.Start.Date <= today && today <= last ? "Today" : Day(a.Start);
            return $"{from} to {Day(last)}";
        }

        public static string PriorityWord(CoverPriority? p) => p switch
        {
            CoverPriority.Critical => "Critical",
            CoverPriority.High => "High priority",
            CoverPriority.Low => "Low priority",
            _ => "Standard",
        };

        public static string PayWord(VisitPayState? s) => s switch
        {
            VisitPayState.Rostered => "Booked",
            VisitPayState.OnNow => "On now",
            VisitPayState.ToCheck => "Being checked",
            VisitPayState.ReadyForPay => "Approved",
            VisitPayState.InPayRun => "In the pay run",
            VisitPayState.NotPaid => "Not paid",
            VisitPayState.PaidCancelledLate => "Paid, cancelled late",
            VisitPayState.Leave => "Leave",
            VisitPayState.Paid => "Paid",
            _ => "Booked",
        };
    }

    /// <summary>Hours for one period of the trend: planned, rostered, worked and not planned.</summary>
    private sealed record HoursTrendSum(HoursTrendPeriodDto Period, double Planned, double Rostered, double Worked, double NotPlanned);
    /// <summary>One required course with how many are complete, in progress, expired or not
    /// started; <c>Total</c> adds them.</summary>
    private sealed record RequiredCourse(string Name, int Complete, int InProgress, int Expired, int NotStarted)
    {
        /// <summary>
        /// Each count is taken to sit in exactly one state, so the four add to the whole.
        /// </summary>
        public int Total => Complete + InProgress + Expired + NotStarted;
    }

    internal static bool IsCreditOrRejected(FundingClaimRowDto c) =>
        c.IsCredit || c.Status is ServiceClaimStatus.Rejected or ServiceClaimStatus.Cancelled;

    /// <summary>
    /// Compares year and month of the claim start only; the time of day and day of month play no
    /// part.
    /// </summary>
    internal static bool InMonth(FundingClaimRowDto c, DateTime m) =>
        c.ClaimStartDate.Year == m.Year && c.ClaimStartDate.Month == m.Month;

    internal static string Since(DateTime at) =>
        at.Date == Today ? $"since {at:h:mmtt}" : $"since {Day(at)}, {at:h:mmtt}";

    internal static string TempPasswordNote(AccessUserDto u) => u.UsingTempPassword ? " · temporary password" : "";

    /// <summary>How many devices are in a status.</summary>
    private static int DevicesIn(OfflineDeviceStatus s, IEnumerable<OfflineDeviceDto> devices) =>
        devices.Count(d => OfflineComputerRules.StatusOf(d.Status) == s);

    /// <summary>
    /// A turn with Helped left null does not count as unhelpful; only an explicit false does.
    /// </summary>
    internal static bool WasUnhelpful(FeedbackReportDto r) =>
        r.Asked is { } asked && asked.Turns.Any(t => t.Helped == false);

    /// <summary>
    /// The asked screen wins over the report's own screen; the fallback text appears only when both
    /// are null.
    /// </summary>
    internal static string ScreenOf(FeedbackReportDto r) => r.Asked?.Screen ?? r.Screen ?? "No screen given";

    /// <summary>
    /// A missing start date never counts; the window is inclusive of day seven and also takes start
    /// dates already past.
    /// </summary>
    internal static bool NotReadySoon(NewStaffRowDto r) =>
        !r.Ready && r.StartsOn is DateTime starts && starts.Date <= Today.AddDays(7);

    internal static bool IsSignedOff(SupervisionStage stage) =>
        stage is SupervisionStage.Finished or SupervisionStage.Closed or SupervisionStage.Ended;

    internal static string AssessmentState(ManagerClientFactsDto c) => c.Clock switch
    {
        AssessmentClock.Due => "due",
        AssessmentClock.Overdue => "overdue",
        _ => c.Submitted > 0 ? "waiting" : c.AgreementStep.HasValue ? "agree" : "up",
    };

    /// <summary>
    /// Feedback already given closes the ask, whatever the rating and no-show flags say.
    /// </summary>
    internal static bool FeedbackOpen(ApptFeedbackAskDto a) => a.Given is null && (a.RatingOpen || a.NoShowOpen);

    /// <summary>
    /// Each shift adds at least zero, so an end before its start never lowers the total.
    /// </summary>
    internal static double TotalHours(IEnumerable<ApptShiftCardDto> shifts) =>
        shifts.Sum(s => Math.Max(0, (s.End - s.Start).TotalHours));

    internal static string? OpenShiftLine(ApptOpenShiftDto o) => RosterBits.Join(RosterBits.Times(o.Start, o.End), o.Suburb);

    /// <summary>
    /// Only decisions dated within the last 30 days count; a request with no decision date never
    /// does.
    /// </summary>
    internal static bool DecidedLately(ApptAvailabilityRequestDto r, AvailabilityAskState s) =>
        r.State == s && r.DecidedAt is DateTime at && at >= Today.AddDays(-30);

    internal static string AskLine(ApptAvailabilityRequestDto r) => r.State switch
    {
        AvailabilityAskState.Pending => "Waiting since " + Day(r.RequestedAt),
        AvailabilityAskState.Approved => r.DecidedAt is DateTime approved ? "Approved " + Day(approved) : "Approved",
        AvailabilityAskState.Declined => (r.DecidedAt is DateTime declined ? "Declined " + Day(declined) : "Declined")
            + (string.IsNullOrEmpty(r.DecisionNote) ? "" : ": " + r.DecisionNote),
        _ => "Withdrawn",
    };

    internal static bool Unfilled(ApptShiftCardDto s) => !s.WorkerId.HasValue;

    /// <summary>Where a shift sorts on the board: trouble first, settled last.</summary>
    internal static int Rank(ApptShiftCardDto s)
    {
        // Cancellation outranks every other flag, so a cancelled shift that is also missed or
        // unfilled still sorts near the bottom.
        if (RosterBits.Cancelled(s.Outcome)) return 5;
        if (s.Missed) return 0;
        if (s.CannotCome) return 1;
        // Among unfilled shifts, only Critical cover moves ahead; High, Low and no priority share
        // the next rank.
        if (Unfilled(s)) return s.CoverPriority == CoverPriority.Critical ? 2 : 3;
        // Shifts with an arrival time sort just above cancelled ones; shifts with none sort last
        // of all.
        return s.ArrivingAt.HasValue ? 4 : 6;
    }

    internal static double Hours(ApptShiftCardDto s) => Math.Max(0, (s.End - s.Start).TotalHours);

    internal static bool IsCritical(ApptShiftCardDto s) => s.CoverPriority == CoverPriority.Critical;

    /// <summary>How many people's hours are in a status.</summary>
    private static int PeopleFor(ClientHoursStatus s, IEnumerable<ApptPeopleHoursLineDto> all) => all.Count(l => l.Status == s);
}
