using Raldalio.Core.Roster;

namespace Raldalio.Core.Payroll;

/// <summary>
/// Produces <see cref="PayShift"/> rows from roster <em>visits</em> and from leave: one pay row
/// per visit and one per leave record. The pay code comes from the holiday decision, the visit's
/// outcome, the kind of work or, for funded kinds, the service type of a paying client.
/// </summary>
public static class NativePayRules
{
    /// <summary>
    /// The longest stretch of time a leave record is paid for. A longer span is not paid here.
    /// </summary>
    public const double LeaveMaxHours = 24;

    /// <summary>
    /// True when a kind is a sleepover or is worked at home.
    /// </summary>
    public static bool WorkedByRule(Kind kind) =>
        kind is not null && (kind.Category == WorkCategory.Sleepover || kind.AtHouse);

    /// <summary>
    /// True when a visit's outcome means the provider needed the client covered and nobody worked.
    /// </summary>
    public static bool NobodyNeeded(VisitOutcome? o) => o is
        >= VisitOutcome.CancelledWithNotice and <= VisitOutcome.NotDelivered;

    public sealed record Client(int? ServiceLineId, VisitOutcome? Outcome, bool NotPaid, bool NotBilled);

    /// <param name="Outcome">
    /// What happened to the visit. When null, the clients' outcome is used while it is unanimous.
    /// </param>
    /// <param name="Km">Kilometres travelled, paid only on approved visits.</param>
    public sealed record Visit(string Key, int? ShiftId, int WorkerId, int KindId,
        DateTime Start, DateTime End, bool Approved, bool Paid, double PaidHours,
        VisitOutcome? Outcome, HolidayDecision? Holiday, IReadOnlyList<Client> Clients, float Km,
        int TravelMinutes = 0);

    public sealed record Leave(string Key, int WorkerId, int LeaveTypeId,
        DateTime Start, DateTime End);

    public sealed record Kind(int Id, string Name, WorkCategory Category, bool Billable,
        WorkPayCodeFrom PayCodeFrom, bool AtHouse = false);

    /// <summary>
    /// Whether a visit's span meets one of the given holiday days.
    /// </summary>
    public static bool Touches(DateTime start, DateTime end, IReadOnlySet<DateTime> holidays)
    {
        // The walk starts at midnight of the start day and stops before the end, so a visit from
        // 22:00 to 06:00 checks both dates, while one ending exactly at 00:00 checks only its
        // first day. A zero-length span still checks its own date unless it sits exactly on
        // midnight.
        for (var d = start.Date; d < end; d = d.AddDays(1))
            if (holidays.Contains(d)) return true;
        return false;
    }

    /// <summary>
    /// The holiday decision on a visit. A kept answer (<see cref="Visit.Holiday"/>) wins. Otherwise a
    /// sleepover or at-home kind whose span touches a holiday is paid as worked; anything else has
    /// no decision.
    /// </summary>
    public static HolidayDecision? HolidayOf(Visit v, Kind? kind, IReadOnlySet<DateTime> holidays)
    {
        // A kept decision is returned even for kinds that the sleepover or at-home rule would not
        // cover.
        if (v.Holiday is { } held) return held;
        if (!WorkedByRule(kind) || !Touches(v.Start, v.End, holidays)) return null;
        return HolidayDecision.Worked;
    }

    /// <summary>
    /// The code to pay a rostered visit under, and whether it came from a client's service type.
    /// A holiday decision picks the holiday code (the sleepover one for sleepovers); a stood-down
    /// visit pays the stood-down code. Otherwise the kind's code applies, unless the kind takes its
    /// pay code from funding and a paying client's service type has a code of its own.
    /// </summary>
    public static (int? Code, bool FromService) CodeOf(Visit v, Kind? kind, HolidayDecision? holiday,
        Func<string, int?> setting, Func<int, int?> serviceTypeCode)
    {
        var sleepover = kind?.Category == WorkCategory.Sleepover;
        // Decisions other than these two fall through to the outcome and kind logic below.
        if (holiday is { } d) switch (d)
        {
            case HolidayDecision.Worked or HolidayDecision.WorkedNotWorkingDay:
                return (setting(sleepover ? "PayCode.SleepoverHolidayWorked" : "PayCode.HolidayWorked"), false);
            case HolidayDecision.Taken:
                return (setting(sleepover ? "PayCode.SleepoverHolidayTaken" : "PayCode.HolidayTaken"), false);
        }

        // With no outcome of its own, a visit whose clients all say StoodDown still pays the
        // stood-down code. Mixed client outcomes give none.
        var outcome = OutcomeOf(v);
        // Only StoodDown has its own code here. The other outcomes in NobodyNeeded go on to the
        // kind or service code.
        if (outcome == VisitOutcome.StoodDown) return (setting("PayCode.StoodDown"), false);
        var kindCode = setting(PayCodeSettings.KindKey(v.KindId));
        // Only a kind whose pay code comes from funding looks at the clients' service types.
        if (kind is not { PayCodeFrom: WorkPayCodeFrom.Funding }) return (kindCode, false);
        // The first client with a service type that is paid and whose outcome pays prices the visit
        // at that type's code, when the type has one.
        var serviceType = v.Clients.FirstOrDefault(c => c.ServiceLineId is not null && !c.NotPaid && ShiftRules.OutcomePays(c.Outcome))?.ServiceLineId;
        // A service type without a code of its own falls back to the kind's code, and so does a
        // visit with no qualifying client.
        var code = serviceType is { } id ? serviceTypeCode(id) : null;
        return code is { } c ? (c, true) : (kindCode, false);
    }

    /// <summary>
    /// What happened to the visit: its own <see cref="Visit.Outcome"/> when set, otherwise what the
    /// visit's clients say where they all say the same thing.
    /// </summary>
    public static VisitOutcome? OutcomeOf(Visit v) =>
        v.Outcome ?? (v.Clients.Count > 0 && v.Clients.Select(c => c.Outcome).Distinct().Count() == 1
            ? v.Clients[0].Outcome
            : null);

    public static PayShift ToPayShift(Visit v, Kind? kind, IReadOnlySet<DateTime> holidays,
        Func<string, DateTime, int?> setting, Func<int, int?> serviceTypeCode, Func<int?, PayCode> code)
    {
        var holiday = HolidayOf(v, kind, holidays);
        // Every setting is read as at the visit's start, so a code change dated mid-visit does not
        // split it.
        var (codeId, fromService) = CodeOf(v, kind, holiday, key => setting(key, v.Start), serviceTypeCode);
        // A visit counts as paid only when it is both approved and marked paid.
        var p = new NativePay(
            Key: v.Key,
            Paid: v.Approved && v.Paid,
            Hours: v.PaidHours,
            CodeFromServiceType: fromService,
            Bank: AlternativeDays.Earns(v, holiday),
            HolidaySleepover: holiday is not null && kind?.Category == WorkCategory.Sleepover);
        // A visit with no shift is written with shift id 0. Travel distance is zeroed unless the
        // visit is approved.
        return new PayShift(v.ShiftId ?? 0, v.WorkerId, v.Start, v.End, 2, 0,
            code(codeId), null, v.Approved ? v.Km : 0, 0, v.TravelMinutes, p);
    }

    public static PayShift ToPayShift(Leave l, Func<string, DateTime, int?> setting, Func<int?, PayCode> code)
    {
        // For example, 09:00 to 17:30 gives 8.5 hours. An end before the start gives negative
        // hours, which are not paid.
        var workedHours = (l.End - l.Start).TotalHours;
        // A zero or multi-day span is not paid.
        var p = new NativePay(
            Key: l.Key,
            Paid: workedHours is > 0 and <= LeaveMaxHours,
            Hours: workedHours,
            CodeFromServiceType: false,
            Bank: false,
            HolidaySleepover: false);
        // The leave code is looked up by leave type as at the leave's start. No travel distance or
        // minutes are carried.
        return new PayShift(0, l.WorkerId, l.Start, l.End, 2, 0,
            code(setting(PayCodeSettings.LeaveKey(l.LeaveTypeId), l.Start)), null, 0, 0, 0, p);
    }
}
