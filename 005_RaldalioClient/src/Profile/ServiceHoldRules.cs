using System.Globalization;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Profile;

/// <summary>
/// What a service line's hold says: which hold is open, when one may be placed, and the
/// words the services tab and the hold form show about it.
/// </summary>
public static class ServiceHoldRules
{
    /// <summary>The open hold, the latest started where several read open; null when none is.</summary>
    public static ServiceLineHoldDto? Active(IEnumerable<ServiceLineHoldDto>? holds)
        => holds?.Where(h => h.IsActive).OrderByDescending(h => h.StartDate).FirstOrDefault();

    /// <summary>A hold goes only on a line that is in service and not waiting on its exit.</summary>
    public static bool CanPlace(ServiceLineStatus status, bool exitWaits)
        => status == ServiceLineStatus.Current && !exitWaits;

    public static string Day(DateTime date) => date.ToString("d MMM yyyy", CultureInfo.InvariantCulture);

    /// <summary>"Since 3 Mar 2026 · 12 days", with the planned end where there is one.</summary>
    public static string Span(ServiceLineHoldDto hold, DateTime today)
    {
        var days = Math.Max(0, (int)(today.Date - hold.StartDate.Date).TotalDays);
        var since = $"Since {Day(hold.StartDate)} · {days} {(days == 1 ? "day" : "days")}";
        return hold.EndDate is { } end ? $"{since} · planned to end {Day(end)}" : $"{since} · no planned end";
    }

    /// <summary>The reason given when the hold was placed.</summary>
    public static string Why(ServiceLineHoldDto hold)
        => string.IsNullOrWhiteSpace(hold.Notes) ? "No reason was given." : hold.Notes.Trim();

    public static string PlacedBy(ServiceLineHoldDto hold)
        => string.IsNullOrWhiteSpace(hold.CreatedByName)
            ? $"Placed {Day(hold.CreatedDate)}"
            : $"Placed by {hold.CreatedByName} {Day(hold.CreatedDate)}";

    /// <summary>Said once the planned end has passed and the line has not been resumed; null otherwise.</summary>
    public static string? LateLine(ServiceLineHoldDto hold, DateTime today)
        => hold.IsActive && hold.EndDate is { } end && end.Date < today.Date
            ? $"Planned to end {Day(end)}: resume the line or change the hold."
            : null;
}
