using System.Globalization;

using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Forms;
using Raldalio.Core.Payroll;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Roster;

/// <summary>Pure rules behind a member asking for leave from the Ask page's Leave category.</summary>
public static partial class LeaveRequestRules
{
    /// <summary>
    /// Field keys are the names answers are stored under; renaming one leaves earlier saved answers
    /// unread.
    /// </summary>
    public const string TypeField = "type";
    public const string StartField = "start";
    public const string EndField = "end";
    public const string RelationshipField = "rel";
    public const string NoteField = "note";
    public const string ManagerNoteField = "mnote";
    public const string ShiftsField = "shifts";
    public const string BalanceField = "bal";
    public const string LeaveTypesList = "leave-types";
    public const string PublicHolidayKey = "public-holiday";
    public const string PublicHolidayLabel = "Public holiday";

    public const string ShortWords = "Not enough leave for this type: at the pay run, what is over the balance is paid as unpaid leave. This is a warning, not a refusal.";

    /// <summary>
    /// Answer keys starting with an underscore hold values the form works out, not anything the
    /// member types.
    /// </summary>
    public const string EndEarlyBackAnswer = "_lvendback";
    public const string EndEarlyByAnswer = "_lvendby";
    public const string FirstEndAnswer = "_lvfirstend";
    public const string EndsOnNoShiftHeading = "Check the end date";

    public const string ForField = "for";
    public const string ForMe = "me";
    public const string ForOther = "other";
    public const string PersonField = "person";
    public const string HowField = "how";
    public const string SpanField = "span";
    public const string SpanWhole = "whole";
    public const string SpanPart = "part";
    public const string AtWorkField = "atwork";
    public const string AtWorkYes = "yes";
    public const string AtWorkNo = "no";
    public const string AtWorkUnsure = "unsure";
    public const string ManagerAtWorkField = "matwork";
    public const string InjuryField = "injured";
    public const string ReportField = "report";
    public const string ClaimField = "claim";
    public const string CertificateField = "cert";
    public const string FirstWeekField = "firstweek";
    public const string FirstWeekSick = "sick";
    public const string FirstWeekUnpaid = "unpaid";
    public const string RelationshipWhoField = "relwho";
    public const string OverField = "over";
    public const string OverAnnual = "annual";
    public const string OverUnpaid = "unpaid";
    public const string SplitAnswer = "_lvsplit";
    public const string SomeoneElse = "someone-else";

    public const double SalariedDayHours = 8.0;
    public const double SalariedWeekHours = 40.0;

    public static List<FormOptionDef> Options(IEnumerable<ApptLeaveType> types)
    {
        // Only active types are offered, ordered by sort order and then by name so equal sort
        // orders stay stable; the option key is the id in invariant digits, which AskOf parses
        // back.
        return [.. types
            .Where(t => t.IsActive)
            .OrderBy(t => t.SortOrder)
            .ThenBy(t => t.Name)
            .Select(t => new FormOptionDef(t.Id.ToString(CultureInfo.InvariantCulture), t.Name))];
    }

    /// <summary>A date plus a wall-clock time; a value with no time is whole days.</summary>
    public static DateTime? At(FormValue? v, bool end)
    {
        // No date means no point in time, so the ask stays incomplete rather than guessing one.
        if (v?.Date is not { } d) return null;
        var time = v.Time;
        if (!string.IsNullOrEmpty(time)
            && TimeSpan.TryParseExact(time, ["hh\\:mm", "h\\:mm", "hh\\:mm\\:ss"],
                CultureInfo.InvariantCulture, out var parsed))
            return d.Date + parsed;
        // With no usable time, a start is taken as midnight and an end as the last second of that
        // day, so a single date covers the whole day.
        return end ? d.Date.AddDays(1).AddSeconds(-1) : d.Date;
    }

    public sealed record Ask(int? LeaveTypeId, bool PublicHoliday, DateTime? Start, DateTime? End, string? Note)
    {
        public bool Complete => LeaveTypeId.HasValue && Start.HasValue && End.HasValue;
    }

    public static Ask AskOf(IReadOnlyDictionary<string, FormValue> answers)
    {
        string? key = answers.TryGetValue(TypeField, out var t) ? t.Keys.FirstOrDefault() : null;
        var ph = key == PublicHolidayKey;
        // The public holiday key is not a type id, so it leaves LeaveTypeId null; any other key
        // that is not an integer also gives null.
        int? type = ph || !int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? null : id;
        var note = answers.TryGetValue(NoteField, out var n) && !string.IsNullOrWhiteSpace(n?.Text) ? n!.Text!.Trim() : null;
        return new Ask(type, ph, At(answers.GetValueOrDefault(StartField), false), At(answers.GetValueOrDefault(EndField), true), note);
    }

    public static List<FormProblem> Problems(Ask ask, IReadOnlyCollection<int> activeTypeIds)
    {
        var p = new List<FormProblem>();
        // A missing type is not reported here; Complete covers that. This only catches an id that
        // is not active.
        if (ask.LeaveTypeId is { } t && !activeTypeIds.Contains(t))
            p.Add(new(TypeField, "Choose a leave type from the list."));
        // An end equal to the start is refused as well, since it would cover no time.
        if (ask.Start is { } s && ask.End is { } e && e <= s)
            p.Add(new(EndField, "The end must be after the start."));
        return p;
    }

    /// <summary>The stretch a leave adds: through the end of its last day.</summary>
    public static (DateTime Start, DateTime End) WindowOf(DateTime start, DateTime end) =>
        LeaveFormRules.Window(start, end);

    /// <summary>The target an ordinary leave type books against, or the public holiday one.</summary>
    public static LeaveFormRules.LeaveTarget TargetOf(ApptLeaveType? type, bool publicHoliday) =>
        !publicHoliday && type != null
            ? new LeaveFormRules.LeaveTarget(0, type.Id, false, !type.OpensNoCover, type.Paid, !type.Paid)
            : new LeaveFormRules.LeaveTarget(7, null, true, true, false, false);

    /// <summary>A leave the member already has, as far as a clash with a new request goes.</summary>
    public sealed record OwnLeave(int AbsenceId, DateTime Start, DateTime End, AbsenceState State);

    /// <summary>What stops a member asking for leave, or null when nothing does; naming what is blocking when something is.</summary>
    public static string? RequestProblem(DateTime start, DateTime end,
        IEnumerable<OwnLeave> own, IReadOnlyCollection<int> ignore, DateTime? lockStart, DateTime? lockEnd)
    {
        // The same check runs here as in Problems, because this can be reached without going
        // through the form.
        if (end <= start) return "The end must be after the start.";
        // Only requested or approved leave blocks; the ignore list lets a leave being edited skip
        // a clash with itself. The earliest clash is named so the message is the same each time.
        if (own.Where(a => !ignore.Contains(a.AbsenceId)
                && a.State is AbsenceState.Requested or AbsenceState.Approved
                && a.Start < end && a.End > start)
            .OrderBy(a => a.Start).FirstOrDefault() is { } clash)
            return clash.State == AbsenceState.Approved
                ? "You already have leave approved over " + Span(clash.Start, clash.End)
                  + ". If it was a mistake, open that leave and press Request cancellation. Otherwise ask for the days around it."
                : "You have already asked for leave over " + Span(clash.Start, clash.End)
                  + ". If it was a mistake, open that leave and press Withdraw. Otherwise ask for the days around it.";
        // The lock is checked only after clashes, so a clash message always wins over the lock
        // one.
        return LeaveFormRules.OverlapsLock(start, end, lockStart, lockEnd)
            ? "That time is in a pay period payroll has already locked. Ask payroll to record it."
            : null;
    }

    /// <summary>How the leave takes a rostered shift, said in one line.</summary>
    public static string TakeWords(LeaveFormRules.ShiftTake how) => how switch
    {
        LeaveFormRules.ShiftTake.OpenSeat => "Open for cover",
        LeaveFormRules.ShiftTake.HolidayTaken => "Public holiday taken",
        LeaveFormRules.ShiftTake.ByHand => "Added by hand",
        LeaveFormRules.ShiftTake.Worked => "Worked during leave",
        _ => "Off the roster",
    };

    /// <summary>
    /// A stretch ending at the next midnight is still shown as one day, with only the end time.
    /// </summary>
    public static string Span(DateTime start, DateTime end) =>
        start.Date == end.Date || end == start.Date.AddDays(1)
            ? start.ToString("ddd d MMM", NzCulture.Nz) + " " + SeriesRules.Clock(start) + "–" + SeriesRules.Clock(end)
            : start.ToString("ddd d MMM", NzCulture.Nz) + " " + SeriesRules.Clock(start) + "–" + end.ToString("ddd d MMM", NzCulture.Nz) + " " + SeriesRules.Clock(end);

    public sealed record DaysAskedFor(int Days, bool Whole, string Amount, string Dates);

    /// <summary>
    /// The days a leave covers, counting only their dates. A stretch from midnight to the last
    /// minute of its last day is whole days; anything else is shown with its times.
    /// </summary>
    public static DaysAskedFor? DaysAsked(DateTime start, DateTime end)
    {
        // Counting goes over the widened window, so a whole-day end reaches the end of its last
        // day.
        var (ws, we) = WindowOf(start, end);
        if (we <= ws) return null;
        // Days count calendar dates touched, so 9pm Monday to 2am Tuesday counts as 2 days.
        var days = (we.Date - ws.Date).Days + 1;
        // Any end from 23:59 on counts as whole, so both 23:59 and 23:59:59 ends pass.
        var whole = ws.TimeOfDay == TimeSpan.Zero && we.TimeOfDay >= new TimeSpan(23, 59, 0);
        var counted = days == 1 ? "1 day" : $"{days} days";
        return new DaysAskedFor(days,
            whole,
            whole ? counted : days == 1 ? "Part of 1 day" : "Over " + counted,
            !whole ? Span(ws, we) : days == 1
                ? ws.ToString("ddd d MMM", NzCulture.Nz)
                : ws.ToString("ddd d MMM", NzCulture.Nz) + " to " + we.ToString("ddd d MMM", NzCulture.Nz));
    }

    /// <summary>
    /// What a member has left: the weeks earned, plus what has accrued beyond the weeks kept back.
    /// </summary>
    public static double Available(double earned, double accrual, double keepBack = 2.0) =>
        Math.Round(earned + Math.Max(accrual - keepBack, 0.0), 2);

    /// <summary>
    /// Units come from the payroll defaults so balances and pay runs use the same unit.
    /// </summary>
    public static LeaveBalanceUnits UnitsOf(LeaveBalanceType type) => LeaveAdjustmentRules.DefaultLeaveUnits(type);

    /// <summary>
    /// Any type other than annual or alternative is shown as sick leave.
    /// </summary>
    public static string NameOf(LeaveBalanceType type) => type switch
    {
        LeaveBalanceType.AL4W => "Annual leave",
        LeaveBalanceType.ALTHOL => "Alternative leave",
        _ => "Sick leave",
    };

    /// <summary>
    /// Only exactly 1 is singular, so 0 and 1.5 both take the plural.
    /// </summary>
    public static string UnitWords(LeaveBalanceUnits units, double amount) => units switch
    {
        LeaveBalanceUnits.Days => amount == 1 ? "day" : "days",
        LeaveBalanceUnits.Weeks => amount == 1 ? "week" : "weeks",
        _ => amount == 1 ? "hour" : "hours",
    };

    /// <summary>
    /// Up to two decimals with trailing zeros dropped: 2.50 weeks shows as "2.5 weeks".
    /// </summary>
    public static string AmountWords(LeaveBalanceUnits units, double amount) =>
        amount.ToString("0.##", CultureInfo.InvariantCulture) + " " + UnitWords(units, amount);

    /// <summary>A stretch of taken leave hours, on one day.</summary>
    public sealed record TakenHours(DateTime Start, DateTime End)
    {
        /// <summary>
        /// Can be negative or zero if End is not after Start; Spent skips those only for
        /// alternative leave.
        /// </summary>
        public double Hours => (End - Start).TotalHours;
    }

    /// <summary>
    /// What taking the time already spent in a pay period costs, in that type's own unit. Each
    /// account counts as the pay run does: sick by the day against the member's own roster or a
    /// shift's length, alternative by the day, annual by the week against the member's own roster.
    /// </summary>
    public static double Spent(LeaveBalanceType type, IReadOnlyCollection<TakenHours> taken,
        Func<DateTime, double> rosteredOnDay, Func<DateTime, double> rosteredInWeek,
        bool salaried)
    {
        // No taken hours costs nothing, whatever the type.
        if (taken.Count == 0) return 0;
        switch (type)
        {
            case LeaveBalanceType.ALTHOL:
                // Alternative leave costs one day for each date with some time taken, however
                // short.
                return taken.Where(t => t.Hours > 0).Select(t => t.Start.Date).Distinct().Count();
            case LeaveBalanceType.SICK:
            {
                double s = 0;
                foreach (var day in taken.GroupBy(t => t.Start.Date))
                {
                    // A day with nothing rostered is worth 0 and costs nothing, which avoids
                    // dividing by zero.
                    var worth = salaried ? SalariedDayHours : rosteredOnDay(day.Key);
                    // A day costs at most one: 10 hours against an 8-hour roster still costs 1.
                    if (worth > 0) s += Math.Min(1.0, day.Sum(t => t.Hours) / worth);
                }
                return Math.Round(s, 2);
            }
            default:
            {
                double s = 0;
                // Annual leave is counted by Monday-started weeks; 20 hours against a 40-hour week
                // costs 0.5 of a week.
                foreach (var week in taken.GroupBy(t => MondayOf(t.Start)))
                {
                    var worth = salaried ? SalariedWeekHours : rosteredInWeek(week.Key);
                    if (worth > 0) s += Math.Min(1.0, week.Sum(t => t.Hours) / worth);
                }
                return Math.Round(s, 2);
            }
        }
    }

    /// <summary>
    /// The working days a salaried member takes off: weekdays that are not holidays, a whole day
    /// as nine to five, and a part day as the hours it covers, up to a day's worth.
    /// </summary>
    public static List<TakenHours> SalariedDays(DateTime start, DateTime end, IEnumerable<DateTime> holidays)
    {
        // Holidays are matched by date only, so a time on them does not matter.
        var off = holidays.Select(h => h.Date).ToHashSet();
        var days = new List<TakenHours>();
        // The loop runs while the day starts before end, so an end exactly at midnight does not
        // add the next day.
        for (var day = start.Date; day < end; day = day.AddDays(1))
        {
            if (day.DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday || off.Contains(day)) continue;
            var from = start > day ? start : day;
            var to = end < day.AddDays(1) ? end : day.AddDays(1);
            if (to <= from) continue;
            // A full day is recorded as 9 to 5 whatever the asked times, so it is always 8 hours.
            if (from == day && to >= day.AddDays(1).AddMinutes(-1))
                days.Add(new TakenHours(day.AddHours(9), day.AddHours(17)));
            else
                days.Add(new TakenHours(from, from.AddHours(Math.Min(SalariedDayHours, (to - from).TotalHours))));
        }
        return days;
    }

    /// <summary>
    /// DayOfWeek starts at Sunday as 0; the shift by 6 mod 7 makes Monday 0, so a Sunday goes back
    /// 6 days.
    /// </summary>
    public static DateTime MondayOf(DateTime d) => d.Date.AddDays(-(((int)d.DayOfWeek + 6) % 7));

    /// <summary>Whether what is spent uses up all of the balance; a warning, not a refusal.</summary>
    public static bool Short(double available, double spent) => spent > 0 && available - spent <= 0;

    /// <summary>
    /// The last day of a window: a whole-day window ends at the next midnight, which belongs to the day
    /// before.
    /// </summary>
    public static DateTime LastDayOf(DateTime windowEnd) =>
        (windowEnd.TimeOfDay == TimeSpan.Zero ? windowEnd.AddDays(-1) : windowEnd).Date;

    /// <summary>
    /// What stops a member asking to be back early: back on or before the day the leave began,
    /// after its last day, or on a day from then on that payroll has locked.
    /// </summary>
    public static string? EndEarlyProblem(DateTime start, DateTime end, DateTime back,
        DateTime? lockStart, DateTime? lockEnd)
    {
        // Only the date of the first day back counts; its time is dropped.
        var day = back.Date;
        if (day <= start.Date)
            return "The first day back must be after the leave starts. To take back the whole leave, request cancellation.";
        if (day > LastDayOf(end))
            return "The first day back must be on or before " + LastDayOf(end).ToString("ddd d MMM", NzCulture.Nz)
                + ", the last day of this leave.";
        // The lock is checked from the day back to the old end, since only that part changes.
        return LeaveFormRules.OverlapsLock(day, end, lockStart, lockEnd)
            ? "That day is in a pay period payroll has already locked. Ask payroll to change it."
            : null;
    }

    /// <summary>A leave may be ended early once its first day has begun, while some day after the
    /// first and past any locked pay period is still within it.</summary>
    public static bool MayEndEarly(DateTime start, DateTime end, DateTime today, DateTime? lockStart, DateTime? lockEnd)
    {
        // Leave not yet begun is cancelled, not ended early.
        if (today.Date < start.Date) return false;
        var earliest = start.Date.AddDays(1);
        // When the lock covers the early days, the first day back can be no sooner than the day
        // after the lock ends.
        if (LeaveFormRules.OverlapsLock(earliest, end, lockStart, lockEnd) && lockEnd is { } lockEnds)
            earliest = lockEnds.Date.AddDays(1);
        return earliest <= LastDayOf(end);
    }

    /// <summary>What a cut-short leave costs back, in days: how many working days were off before, and how many now.</summary>
    public static string EndEarlyDaysWords(int now, int then) =>
        $"{now} working {(now == 1 ? "day" : "days")} instead of {then}";

    /// <summary>The two dates around the change, for the line that names them.</summary>
    public static string EndEarlyDatesWords(DateTime start, DateTime lastDay, DateTime firstLastDay) =>
        $"{start.ToString("ddd d MMM", NzCulture.Nz)} to {lastDay.ToString("ddd d MMM", NzCulture.Nz)}, not to {firstLastDay.ToString("ddd d MMM", NzCulture.Nz)}";

    /// <summary>What ending early does to the roster day by day: who is back and who stays put.</summary>
    public static string EndEarlySummary(int comesBack, int stays)
    {
        // Both counts zero gets its own line, so the joined sentence below always has at least one
        // part.
        if (comesBack == 0 && stays == 0) return "Nothing is on the roster from the first day back.";
        var parts = new List<string>();
        if (comesBack > 0) parts.Add(comesBack == 1 ? "1 comes back" : $"{comesBack} come back");
        if (stays > 0) parts.Add(stays == 1 ? "1 stays as it is" : $"{stays} stay as they are");
        return "From the first day back: " + string.Join(", ", parts) + ".";
    }

    /// <summary>
    /// Gives a warning when the window's last day has no shift or working day in it, or null when
    /// it does or nothing was taken.
    /// </summary>
    public static string? EndsOnNoShiftWords(DateTime windowEnd,
        IEnumerable<(DateTime Start, DateTime End)> pieces, bool salaried)
    {
        var pieceList = pieces.ToList();
        if (pieceList.Count == 0) return null;
        // Same rule as LastDayOf: an end at midnight belongs to the day before.
        var lastDay = (windowEnd.TimeOfDay == TimeSpan.Zero ? windowEnd.AddDays(-1) : windowEnd).Date;
        // A piece touching any part of the last day means the end date fits and no warning is
        // needed.
        if (pieceList.Any(p => p.Start < lastDay.AddDays(1) && p.End > lastDay)) return null;
        var taken = pieceList.Max(p => p.End);
        // The last piece taken is found by its latest end, using the same midnight rule.
        var takenDay = (taken.TimeOfDay == TimeSpan.Zero ? taken.AddDays(-1) : taken).Date;
        var unit = salaried ? "working day" : "shift";
        return $"It ends on {lastDay.ToString("ddd d MMM", NzCulture.Nz)}, and the last {unit} it takes is on {takenDay.ToString("ddd d MMM", NzCulture.Nz)}. "
            + "The days after that still show as leave on the roster, and any shift booked on them would be taken by it. "
            + "If the leave should finish sooner, change the end date.";
    }

    public static class TypeIds
    {
        /// <summary>
        /// These ids are fixed; Segments books split parts straight against them.
        /// </summary>
        public const int Annual = 1;
        public const int Alternative = 2;
        public const int Bereavement = 3;
        public const int Birthday = 4;
        public const int Unpaid = 5;
        public const int Parental = 6;
        public const int Sick = 7;
        public const int TimeInLieu = 8;
        public const int UnpaidSick = 9;
        public const int UnpaidBereavement = 10;
        public const int Acc = 11;
    }

    public static bool IsAcc(int? typeId) => typeId == TypeIds.Acc;

    // ── Recording kept for compliance ──────────────────────────────

    public static bool IsBereavement(int? typeId) => typeId == TypeIds.Bereavement;

    /// <summary>
    /// Keys are the ids as text, matching the option keys Options makes.
    /// </summary>
    public static IReadOnlyList<string> BereavementKeys { get; } = [TypeIds.Bereavement.ToString(),
        TypeIds.UnpaidBereavement.ToString()];

    /// <summary>Who the person who died was to the member, and how many bereavement days that allows.</summary>
    public sealed record Relationship(string Key, string Label, string Hint, int Days);

    public static IReadOnlyList<Relationship> Relationships { get; } =
    [
        new("partner", "Partner", "Spouse, civil union or de facto", 3),
        new("parent", "Parent", "", 3),
        new("child", "Child", "", 3),
        new("sibling", "Brother or sister", "", 3),
        new("grandparent", "Grandparent", "", 3),
        new("grandchild", "Grandchild", "", 3),
        new("partners-parent", "Partner's parent", "", 3),
        new("pregnancy-loss", "Miscarriage or stillbirth", "Yours or your partner's", 3),
        new("someone-else", "Someone else", "Up to 1 day, when your manager agrees it was a loss for you", 1),
    ];

    /// <summary>
    /// An unknown or missing relationship is given 3 days, the most on the list.
    /// </summary>
    public static int BereavementDays(string? key) =>
        Relationships.FirstOrDefault(r => r.Key == key)?.Days ?? 3;

    /// <summary>
    /// The set is passed by ref only to avoid copying the struct on each read.
    /// </summary>
    private static string? FirstKey(string field, ref AnswerSet a) => a.answers.TryGetValue(field, out var v) ? v.Keys.FirstOrDefault() : null;

    /// <summary>The answers a request's details are read from.</summary>
    private struct AnswerSet
    {
        public IReadOnlyDictionary<string, FormValue> answers;
    }
}
