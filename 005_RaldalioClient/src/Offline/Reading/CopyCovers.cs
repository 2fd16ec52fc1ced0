using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Time;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// When a directory row or a copied section stops covering a person who is not
/// led now: at the last second of the last covered day, New Zealand time. Both
/// read the same trusted instant.
/// </summary>
public static class CopyCovers
{
    /// <summary>
    /// The instant an end reads at, from the last day written as a date: the
    /// last second of that day in New Zealand time.
    /// </summary>
    public static DateTime EndsAtUtc(DateOnly lastDay)
    {
        // The day after the last day, at midnight in New Zealand time, minus one second: for a
        // last day of the 3rd, the end is 23:59:59 on the 3rd, local time.
        var end = NzClock.ToUtc(lastDay.AddDays(1).ToDateTime(TimeOnly.MinValue))
            .AddSeconds(-1);
        // The end is always marked as UTC.
        return DateTime.SpecifyKind(end, DateTimeKind.Utc);
    }

    /// <summary>True when <paramref name="trustedNowUtc"/> is at or past the stored cover, truncated to the second.</summary>
    public static bool HasPassed(DateTime endUtc, DateTime trustedNowUtc) =>
        trustedNowUtc >= new DateTime(
            endUtc.Ticks - (endUtc.Ticks % TimeSpan.TicksPerSecond), DateTimeKind.Utc);

    /// <summary>
    /// True when the row is covered to a last day and that day's end has passed
    /// at the trusted instant. A row with no such cover has no end.
    /// </summary>
    public static bool HasEnded(CopyDirectoryRow row, DateTime trustedNowUtc)
    {
        ArgumentNullException.ThrowIfNull(row);
        // A row whose reason gives no covered day is never ended here.
        return CopyDirectoryWhy.TryCovered(row.Why, out var covered)
            && trustedNowUtc >= EndsAtUtc(covered);
    }

    /// <summary>
    /// True when the row's reason puts no end on it and it is not led now.
    /// </summary>
    public static bool HasNoEndOfItsOwn(CopyDirectoryRow row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // A led row is excluded first, so a led row never counts as lacking an end.
        return row.Why != "led" && !CopyDirectoryWhy.TryCovered(row.Why, out _);
    }

    /// <summary>
    /// True when no section still reads in <paramref name="person"/>: every
    /// served section it copied has an end, and the end has passed.
    /// </summary>
    public static bool BundleHasEnded(CopyPerson person, DateTime trustedNowUtc)
    {
        ArgumentNullException.ThrowIfNull(person);
        // With no served copied section, All is true on the empty list, so such a bundle counts as
        // ended.
        return person.Sections
            .Where(s => s.Copied && CopySections.IsServed(s.Section))
            .ToList()
            .All(s => s.OpenUntilUtc is { } end && HasPassed(end, trustedNowUtc));
    }

    /// <summary>The rows there is still something to find: not one whose end has passed.</summary>
    public static IReadOnlyList<CopyDirectoryRow> InScope(CopyDirectory directory, DateTime trustedNowUtc)
    {
        ArgumentNullException.ThrowIfNull(directory);
        return directory.Rows.Where(row => !HasEnded(row, trustedNowUtc)).ToList();
    }

    /// <summary>
    /// The row for <paramref name="personId"/>, when it is still in scope.
    /// </summary>
    public static CopyDirectoryRow? RowInScope(CopyDirectory directory, int personId, DateTime trustedNowUtc)
    {
        ArgumentNullException.ThrowIfNull(directory);
        // Only the first row for the person is read; a later row with the same id is never looked
        // at.
        var row = directory.Rows.FirstOrDefault(r => r.PersonId == personId);
        return row != null && !HasEnded(row, trustedNowUtc) ? row : null;
    }
}
