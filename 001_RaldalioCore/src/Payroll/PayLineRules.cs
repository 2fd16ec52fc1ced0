using Raldalio.Core.Enums;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Payroll;

/// <summary>
/// One timesheet line's payment: whether it goes to payroll, and why not when it doesn't.
/// Staff off the payroll and unpaid shifts are held out, as are lines filed against a missing
/// code; salaried staff are paid through the file only for leave lines.
/// </summary>
public static class PayLineRules
{
    public const string NotPaidContractor = "Not paid · contractor";
    public const string NotPaidOffPayroll = "Not paid · not on the payroll";
    public const string NotPaidSalaried = "Salaried · no hours line";
    public const string NotPaidNoHours = "Not paid";

    public static Line Of(PayShift shift, PayStaff? staff, bool contractor, IReadOnlyList<PayCode>? codes)
    {
        // With no payroll record, nothing else about the shift is looked at: hours and code are
        // left empty and zero, and only whether the worker is a contractor picks the reason.
        if (staff is null)
            return new Line(false, 0, null, false, 0, 0, contractor ? NotPaidContractor : NotPaidOffPayroll);

        var native = shift.Native;
        // Salaried staff never claim mileage, so their kilometres are zero on every line below.
        var km = staff.IsSalary ? 0f : shift.ApprovedKm;

        // An unpaid shift, or one with zero or negative hours, is held out before the code is
        // checked, so it never reports a missing code.
        if (!native.Paid || native.Hours <= 0)
            return new Line(false, 0, shift.TypeCode, native.CodeFromServiceType, km, 0,
                contractor ? NotPaidContractor : NotPaidNoHours);

        // The code check runs only for paid shifts with hours; its twin is carried onto the line
        // but never decides whether the line is paid.
        var (standing, twin) = PayCodeChecks.Of(shift.TypeCode, codes);

        // A missing code holds the line out with no reason text; the standing itself says why, and
        // the hours and kilometres are kept so the line can be fixed and sent.
        if (standing == PayCodeChecks.Standing.Missing)
            return new Line(false, native.Hours, shift.TypeCode, native.CodeFromServiceType, km, 0, null, standing);

        // Salaried staff go through the file only for leave; any other code is held out with both
        // kilometres and travel minutes set to zero.
        if (staff.IsSalary && shift.TypeCode.Type != PayrollCodeType.Leave)
            return new Line(false,
                native.Hours, shift.TypeCode, native.CodeFromServiceType, 0, 0, NotPaidSalaried, standing, twin);

        // Travel minutes are paid only to hourly staff, like kilometres.
        return new Line(true,
            native.Hours, shift.TypeCode, native.CodeFromServiceType, km,
            staff.IsSalary ? 0 : shift.TravelMinutes, null, standing, twin);
    }

    /// <summary>
    /// A job's mileage split three ways — drives out, the drive home, and extra legs — each the
    /// sum of the job's legs of that kind. Each part is null when the job has no leg of that kind.
    /// </summary>
    public static Drives DrivesOf(IEnumerable<JourneyRules.Leg> legs, string key)
    {
        // Legs belong to one job by key; keys of other jobs are dropped before any sum.
        var own = legs.Where(l => l.Key == key).ToList();

        static decimal? Sum(List<JourneyRules.Leg> own, Func<JourneyRules.Leg, bool> which)
            => own.Any(which) ? own.Where(which).Sum(l => l.NetKm) : null;

        return new Drives(
            Sum(own, l => l.Kind == JourneyRules.LegKind.Drive && !l.ToHome),
            Sum(own, l => l.Kind == JourneyRules.LegKind.Drive && l.ToHome),
            Sum(own, l => l.Kind == JourneyRules.LegKind.Extra));
    }

    /// <param name="KmIn">Drive legs that don't head home.</param>
    /// <param name="KmOut">Drive legs that head home.</param>
    /// <param name="ExtraKm">Extra legs.</param>
    public sealed record Drives(decimal? KmIn, decimal? KmOut, decimal? ExtraKm);

    /// <param name="InFile">Goes to payroll.</param>
    /// <param name="Hours">The native sheet's hours; zero when the shift isn't paid or the staff member is off the payroll.</param>
    /// <param name="CodeFromFunding">The code came from the service type rather than being written in.</param>
    /// <param name="Problem">The code's standing; a missing code holds the line out.</param>
    /// <param name="Twin">The related code the code check reported.</param>
    public sealed record Line(bool InFile, double Hours, PayCode? Code, bool CodeFromFunding, float Km,
        int TravelMinutes, string? NotPaid, PayCodeChecks.Standing Problem = PayCodeChecks.Standing.Good,
        PayCode? Twin = null);
}
