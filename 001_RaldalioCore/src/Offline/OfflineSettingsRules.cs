using Raldalio.Core.Time;

namespace Raldalio.Core.Offline;

/// <summary>
/// The offline terms, counted where they are read. They cover:
/// how long a copy and a kit stay usable; how far back notes and journals reach;
/// how many people a copy holds; and how long named holders and phones may run
/// without signing in (0100–0105, 0133).
///
/// When a term is turned DOWN, the change narrows what later packages carry
/// (0103).
/// </summary>
public static class OfflineSettingsRules
{
    /// <summary>
    /// How long a phone may open without signing in, by default (0133).
    /// </summary>
    public const int PhoneLeaseHours = 72;

    /// <summary>The ceiling for the phone's hours: a week.</summary>
    public const int PhoneLeaseHoursMax = 168;
    // The defaults of the dials, and the ceilings the checks enforce.
    public const int RecordsHours = 72;
    /// <summary>
    /// The phone and named-hour ceilings are declared separately above.
    /// </summary>
    public const int RecordsHoursMax = 168;
    public const int KitHours = 168;
    public const int KitHoursMax = 168;
    public const int NotesMonths = 12;
    public const int JournalDays = 90;
    public const int PeopleCap = 150;
    public const int PicksCap = 30;
    public const int RecentCap = 20;

    /// <summary>A named holder's window after signing in, in hours.</summary>
    public const int NamedLeaseHours = 72;

    /// <summary>The ceiling a dial holds the named lease to (0101 numbers).</summary>
    public const int NamedLeaseHoursMax = 72;

    /// <summary>How many device names one restoration admits (0118).</summary>
    public const int RestorationAdmitted = 4;

    /// <summary>
    /// The reason a set of offline terms is refused, or <c>null</c> when every
    /// number is in its range.
    /// </summary>
    public static string? Refusal(Limits limits)
    {
        // Each check returns the first term out of range, so only one message shows at a time.
        // Hours must be at least 1, while the windows and caps may be 0.
        var n = limits.RecordsHours;
        if (n < 1 || n > RecordsHoursMax)
            return $"How long an offline copy stays usable must be between 1 and {RecordsHoursMax} hours.";
        n = limits.KitHours;
        if (n < 1 || n > KitHoursMax)
            return $"How long the power cut kit stays usable must be between 1 and {KitHoursMax} hours.";
        n = limits.NotesMonths;
        // The defaults for notes and journals are also their ceilings, so raising a default raises
        // the limit too.
        if (n < 0 || n > NotesMonths)
            return $"Notes in an offline copy can reach back at most {NotesMonths} months.";
        n = limits.JournalDays;
        if (n < 0 || n > JournalDays)
            return $"Journals in an offline copy can reach back at most {JournalDays} days.";
        n = limits.PeopleCap;
        if (n < 0 || n > PeopleCap)
            return $"An offline copy can hold at most {PeopleCap} people.";
        n = limits.PicksCap;
        if (n < 0 || n > PicksCap)
            return $"A person can choose at most {PicksCap} people to keep offline.";
        n = limits.RecentCap;
        if (n < 0 || n > RecentCap)
            return $"An offline copy can add at most {RecentCap} people opened recently.";
        n = limits.NamedLeaseHours;
        if (n < 1 || n > NamedLeaseHoursMax)
            return $"A named holder's copy can be refreshed for between 1 and {NamedLeaseHoursMax} hours after they sign in.";
        n = limits.PhoneLeaseHours;
        if (n < 1 || n > PhoneLeaseHoursMax)
            return $"A phone can open without Raldalio for between 1 and {PhoneLeaseHoursMax} hours after its last sign-in with Raldalio.";
        return null;
    }

    /// <summary>
    /// The age windows of a copy: how many months of notes and how many days
    /// of journals, each clamped to its ceiling.
    /// </summary>
    public static (int Notes, int Journals) CopyWindows(Limits limits)
        => (Math.Clamp(limits.NotesMonths, 0, NotesMonths),
            Math.Clamp(limits.JournalDays, 0, JournalDays));

    /// <summary>
    /// Whether saving these terms narrows what a copy carries: any of the notes
    /// window, the journals window, the people cap, the picks cap or the recent
    /// cap went down (0103).
    /// </summary>
    public static bool Narrows(Limits before, Limits after)
        => after.NotesMonths < before.NotesMonths
           || after.JournalDays < before.JournalDays
           || after.PeopleCap < before.PeopleCap
           || after.PicksCap < before.PicksCap
           || after.RecentCap < before.RecentCap;

    /// <summary>
    /// Until when a phone may open without signing in (0133). This is now plus
    /// the phone's hours, clamped to the end of the holder's termination date
    /// when one is recorded.
    /// </summary>
    public static DateTime PhoneLeaseUntil(DateTime nowUtc, int leaseHours, DateTime? terminationDate)
    {
        // The clamp keeps a bad hour count within 1 to 168 even when the terms were never checked.
        var until = nowUtc.AddHours(Math.Clamp(leaseHours, 1, PhoneLeaseHoursMax));
        // A MinValue date counts as no termination. The cut falls at the start of the next NZ day,
        // converted to UTC. So a termination dated the 10th ends the lease at midnight entering
        // the 11th, NZ time.
        if (terminationDate is { } terminated && terminated > DateTime.MinValue)
        {
            var endOfDay = NzClock.ToUtc(terminated.Date.AddDays(1));
            if (endOfDay < until) until = endOfDay;
        }
        // The kind is stamped explicitly, so callers always get a Utc value whichever branch set
        // until.
        return DateTime.SpecifyKind(until, DateTimeKind.Utc);
    }

    /// <summary>
    /// The default offline terms.
    /// </summary>
    public static Limits Defaults { get; } = new(
        RecordsHours, KitHours, NotesMonths, JournalDays,
        PeopleCap, PicksCap, RecentCap, NamedLeaseHours, PhoneLeaseHours);

    /// <summary>
    /// The offline terms from one saved record, in the form every planner and
    /// gate reads.
    /// </summary>
    public sealed record Limits(int RecordsHours, int KitHours, int NotesMonths, int JournalDays,
        int PeopleCap, int PicksCap, int RecentCap, int NamedLeaseHours,
        int PhoneLeaseHours = OfflineSettingsRules.PhoneLeaseHours);
}
