using Raldalio.Core.Forms;

namespace Raldalio.Core.Roster;

/// <summary>The work-injury kind of leave, and the manager's own record from receiving it.</summary>
public static partial class LeaveRequestRules
{
    public sealed record Details(bool ForSomeoneElse, int? PersonId, string? AtWork, string? ManagerAtWork, DateTime? Injury,
        string? FirstWeek, string? Relationship, string? Over, bool Whole)
    {
        /// <summary>Whether it happened at work, with the manager's answer standing in when the
        /// worker was unsure.</summary>
        public string? AtWorkNow => AtWork == AtWorkUnsure ? (ManagerAtWork ?? AtWorkUnsure) : AtWork;
    }

    public static Details? DetailsOf(IReadOnlyDictionary<string, FormValue> answers)
    {
        var a = new AnswerSet { answers = answers };
        var forOther = FirstKey(ForField, ref a) == ForOther;
        var span = FirstKey(SpanField, ref a);
        var start = answers.GetValueOrDefault(StartField);
        var end = answers.GetValueOrDefault(EndField);
        // With no span answer, the leave is whole only when neither start nor end has a time.
        var whole = span == SpanWhole
            || span == null && string.IsNullOrEmpty(start?.Time) && string.IsNullOrEmpty(end?.Time);
        return new Details(
            forOther,
            forOther ? answers.GetValueOrDefault(PersonField)?.Id : null,
            FirstKey(AtWorkField, ref a),
            FirstKey(ManagerAtWorkField, ref a),
            answers.TryGetValue(InjuryField, out var injury) ? injury?.Date?.Date : null,
            FirstKey(FirstWeekField, ref a),
            FirstKey(RelationshipField, ref a),
            FirstKey(OverField, ref a),
            whole);
    }

    /// <summary>
    /// What says a leave they have applied to cannot go ahead as it stands; empty when nothing does.
    /// </summary>
    public static List<FormProblem> DetailProblems(Ask ask, Details d, bool linkedReport)
    {
        var p = new List<FormProblem>();
        // This is checked for every type, not only work injury or bereavement.
        if (d.ForSomeoneElse && d.PersonId == null)
            p.Add(new(PersonField, "Choose who the leave is for."));
        if (IsAcc(ask.LeaveTypeId))
        {
            if (d.AtWork == null) p.Add(new(AtWorkField, "Say whether it happened at work."));
            if (d.Injury is null) p.Add(new(InjuryField, "Give the date of the injury."));
            else if (ask.End is { } ending && d.Injury > ending.Date) p.Add(new(InjuryField, "The injury is after the leave ends. Check the date."));
            // A report is needed only when the worker said yes; unsure does not ask for one.
            if (d.AtWork == AtWorkYes && !linkedReport)
                p.Add(new(ReportField, "Pick the accident or incident report this leave is for, or start one."));
            if (d.AtWork == AtWorkNo && d.FirstWeek == null)
                p.Add(new(FirstWeekField, "Choose how the first week is paid."));
        }
        if (IsBereavement(ask.LeaveTypeId) && d.Relationship == null)
            p.Add(new(RelationshipField, "Choose who they were to you."));
        return p;
    }

    /// <summary>
    /// The first week is the seven days after the injury day: an injury on the 3rd gives the 4th up
    /// to, not including, the 11th.
    /// </summary>
    public static (DateTime From, DateTime Until) FirstWeekOf(DateTime injury) =>
        (injury.Date.AddDays(1), injury.Date.AddDays(8));

    /// <summary>One stretch of a leave, with the type it is recorded as.</summary>
    public sealed record Segment(DateTime Start, DateTime End, int LeaveTypeId, string? Words);

    /// <summary>
    /// The stretches a leave is made of, each with the type the member's paperwork asked for.
    /// </summary>
    public static List<Segment> Segments(int leaveTypeId, Details d, DateTime start, DateTime end,
        IReadOnlyList<DateTime> workingDays, DateTime? split = null)
    {
        // An empty or backwards stretch gives no segments rather than one with no length.
        if (end <= start) return [];

        // The first week runs from the day after the injury; with no date given, the injury is
        // taken as the day before the leave, so the first week starts with it.
        if (IsAcc(leaveTypeId))
        {
            // The first week's end is the point from which ACC pays.
            var injuryStart = FirstWeekOf(d.Injury ?? start.Date.AddDays(-1)).Until;
            // Only a plain no leaves the first week unpaid by the employer; yes, unsure or no
            // answer is paid.
            var paid = d.AtWorkNow != AtWorkNo;
            var first = paid ? TypeIds.Acc : d.FirstWeek == FirstWeekSick ? TypeIds.Sick : TypeIds.UnpaidSick;
            var words = paid ? "First week, paid by us at 80%" : d.FirstWeek == FirstWeekSick ? "First week, sick leave" : "First week, unpaid";
            var parts = new List<Segment>();
            // Either part is left out when the leave falls wholly on one side of the split point.
            if (start < injuryStart) parts.Add(new(start, end < injuryStart ? end : injuryStart, first, words));
            if (end > injuryStart) parts.Add(new(start > injuryStart ? start : injuryStart, end, TypeIds.Unpaid, "Paid by ACC"));
            return parts;
        }
        if (IsBereavement(leaveTypeId))
        {
            var days = BereavementDays(d.Relationship);
            // The switch comes on the first working day after the allowed ones: with 3 days
            // allowed it is the 4th distinct working day. A given split takes its place.
            var switchOn = split ?? workingDays.Select(x => x.Date).Distinct().OrderBy(x => x).Skip(days).Select(x => (DateTime?)x).FirstOrDefault();
            // A switch at or outside the ends leaves the whole leave as bereavement.
            if (switchOn is { } at && at > start && at < end)
            {
                return [new(start, at, TypeIds.Bereavement, "Bereavement leave"),
                        new(at, end, d.Over == OverUnpaid ? TypeIds.UnpaidBereavement : TypeIds.Annual,
                            d.Over == OverUnpaid ? "Unpaid bereavement leave" : "Annual leave")];
            }
        }
        return [new(start, end, leaveTypeId, null)];
    }

    /// <summary>How many working days fall after the part paid at bereavement leave's own rate.</summary>
    public static int DaysOver(Details d, int workingDays) => Math.Max(0, workingDays - BereavementDays(d.Relationship));

    public static (string Days, string Dates) WorkingDaysWords(IReadOnlyCollection<DateTime> days, DateTime start, DateTime end)
    {
        var (ws, we) = WindowOf(start, end);
        // The end is shown as the day before when it falls at midnight, the same rule as
        // LastDayOf.
        var dates = ws.Date == we.Date || we == ws.Date.AddDays(1)
            ? ws.ToString("ddd d MMM", NzCulture.Nz)
            : ws.ToString("ddd d MMM", NzCulture.Nz) + " to " + (we.TimeOfDay == TimeSpan.Zero ? we.AddDays(-1) : we).ToString("ddd d MMM", NzCulture.Nz);
        // Days are counted once per date, so two pieces on one day make one working day.
        var count = days.Select(d => d.Date).Distinct().Count();
        return (count switch
        {
            0 => "No working days",
            1 => "1 working day",
            _ => $"{count} working days",
        }, dates);
    }
}
