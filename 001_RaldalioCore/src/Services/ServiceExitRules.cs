using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace Raldalio.Core.Services;

/// <summary>
/// What the service exit form is held to before an exit is approved, stated where it can be tested without the database:
/// the last day of service is a Sunday, the outcomes are filled in, and a transfer has a service authorisation to move onto.
/// </summary>
public static class ServiceExitRules
{
    public const string NotASunday = "The last day of service is always a Sunday.";
    public const string NoOutcomes = "Fill in Outcomes achieved before approving this exit: what the person achieved while the service ran.";

    /// <summary>
    /// The day is moved to NZ before its weekday is read, so a UTC time late on Saturday can count
    /// as Sunday in NZ.
    /// </summary>
    public static bool IsSunday(DateTime lastDay) => NzClock.ToNzDate(lastDay).DayOfWeek == DayOfWeek.Sunday;

    /// <summary>
    /// Why a last day of service cannot be saved, or null when it can. The day is read as a date in NZ through
    /// <see cref="NzClock"/>. No day, or an empty one, needs nothing checked.
    /// </summary>
    public static string? SundayRule(DateTime? lastDay) =>
        lastDay.HasValue && lastDay.Value != default && !IsSunday(lastDay.Value) ? NotASunday : null;

    /// <summary>The first Sunday on or after a day in NZ: the day itself when it already is one.</summary>
    public static DateTime NextSunday(DateTime day)
    {
        var nz = NzClock.ToNzDate(day);
        // Adding 7 before the modulo keeps the step from 0 to 6: a Wednesday (3) moves on (0 - 3 +
        // 7) % 7 = 4 days.
        return nz.AddDays(((int)DayOfWeek.Sunday - (int)nz.DayOfWeek + 7) % 7);
    }

    /// <summary>
    /// Why an exit cannot be approved without the outcomes filled in, or null when it can. A transfer or a line added in
    /// error is not an exit out of the support, so it needs none.
    /// </summary>
    public static string? OutcomesRule(ReasonForExit? reason, string? outcomes) =>
        reason is not (ReasonForExit.TransferringService or ReasonForExit.AddedInError)
            && string.IsNullOrWhiteSpace(outcomes)
            ? NoOutcomes : null;

    /// <summary>
    /// Why a transfer cannot move a person onto the service being transferred to, or null when it can: the service
    /// authorisation for that service has to be loaded first.
    /// </summary>
    public static string? TransferSaRule(string successorName, bool successorHasSa) => successorHasSa ? null
        : $"No {successorName} service authorisation has been received. A transfer moves the support onto a line the NASC has authorised, " +
          $"so load it on the {successorName} line first.";
}
