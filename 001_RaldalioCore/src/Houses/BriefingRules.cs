namespace Raldalio.Core.Houses;

using System;
using System.Collections.Generic;

/// <summary>
///     Who a briefing is for, how far back it looks, and when a list says it is waiting. Kept
///     here so the page, the read back and the test all take the same answer.
/// </summary>
public static class BriefingRules {
    /// <summary>
    ///     The settings that choose how far back the notes look. One for the house's own notes and
    ///     one for the notes about its residents: the two can be read for the same stretch of time,
    ///     or for different ones.
    /// </summary>
    public const string LookbackHouseNotes = "Residential.Briefing.Lookback.HouseNotes";

    /// <summary>
    /// Resident notes, hazards and incidents each take their own setting, so each can look back its
    /// own number of days.
    /// </summary>
    public const string LookbackResidentNotes = "Residential.Briefing.Lookback.ResidentNotes";
    public const string LookbackHazards = "Residential.Briefing.Lookback.Hazards";
    public const string LookbackIncidents = "Residential.Briefing.Lookback.Incidents";

    /// <summary>How far back each one reads when nothing has been chosen.</summary>
    public static readonly IReadOnlyDictionary<string, int> Defaults = new Dictionary<string, int> {
        [LookbackHouseNotes] = 14,
        [LookbackResidentNotes] = 14,
        [LookbackHazards] = 14,
        [LookbackIncidents] = 14,
    };

    /// <summary>The range a lookback can be chosen in, in days.</summary>
    public const int LookbackMin = 1;

    /// <summary>
    /// Lookbacks are chosen from LookbackMin to LookbackMax days inclusive.
    /// </summary>
    public const int LookbackMax = 90;

    /// <summary>
    ///     For someone who has joined recently. Their house brief looks back no further than this
    ///     many days before their own first day.
    /// </summary>
    public const string NewStarterDaysKey = "Residential.Briefing.NewStarterDays";

    /// <summary>How soon after joining a staff member counts as new.</summary>
    public const int NewStarterDefault = 14;

    /// <summary>The choices a leader sees.</summary>
    public static readonly int[] NotesChoices = { 2, 7, 14, 30 };

    /// <summary>
    /// A choice of 0 reads back only to the new starter's own first day.
    /// </summary>
    public static readonly int[] NewStarterChoices = { 14, 7, 2, 0 };

    public const int ReadByDays = 14;

    /// <summary>The longest a title is kept.</summary>
    public const int TitleMax = 500;

    /// <summary>
    ///     How many days of notes to read for one person. A new starter's reading is cut short so it
    ///     does not reach further back than the new-starter days before they joined.
    /// </summary>
    public static int NotesDaysFor(int lookbackDays, DateTime today, DateTime? startedOn, int newStarterDays) {
        // Without a start date the full lookback is used.
        if (startedOn is not { } start) {
            return lookbackDays;
        }
        // Example: lookback 14, started 3 days ago, new-starter days 2 gives Math.Min(14, 5) = 5
        // days. A longer-serving person gets the full 14.
        return Math.Min(lookbackDays, (today.Date - start.Date).Days + newStarterDays);
    }

    /// <summary>Whether a note or hazard belongs in the window it is being asked about.</summary>
    public static bool InWindow(DateTime itemDay, DateTime today, int lookbackDays) =>
        itemDay.Date >= today.Date.AddDays(-lookbackDays);

    /// <summary>
    ///     Whether a note is waiting for this staff member. A note they wrote is never waiting on
    ///     them, and one changed since it was last read is always shown again.
    /// </summary>
    public static bool Pending(bool ownItem, DateTime? receiptAt, DateTime? lastChangedAt) {
        if (ownItem) {
            return false;
        }
        // A note never read by this person is waiting.
        if (receiptAt is null) {
            return true;
        }
        // A note with no change time, or changed no later than it was read, is not waiting.
        return lastChangedAt is { } changed && changed > receiptAt.Value;
    }

    /// <summary>The order a brief's sections come in, whatever order the rows were read in.</summary>
    public static int SectionOrder(BriefingItemKind kind) => kind switch {
        BriefingItemKind.SiteNote => 0,
        BriefingItemKind.HouseNote => 1,
        BriefingItemKind.PersonNote => 2,
        BriefingItemKind.Hazard => 3,
        _ => 4,
    };

    /// <summary>
    /// Each kind gets its heading here; every kind not named, as in SectionOrder, is shown under
    /// Incidents.
    /// </summary>
    public static string SectionWord(BriefingItemKind kind) => kind switch {
        BriefingItemKind.SiteNote => "Site notes",
        BriefingItemKind.HouseNote => "House notes",
        BriefingItemKind.PersonNote => "Notes about residents",
        BriefingItemKind.Hazard => "Hazards",
        _ => "Incidents",
    };
}
