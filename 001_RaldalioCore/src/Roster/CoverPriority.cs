namespace Raldalio.Core.Roster;

/// <summary>
/// How urgent a vacancy is, for the "Available" workers panel's announcement gate
/// and the report's three-tier sort. Weekdays, ascending —
/// the first values occupy the slots where the original set's notifications sat
/// (3900-3916 out), so no data row means anything new.
/// </summary>
public enum CoverPriority : byte
{
    /// <summary>
    /// Values rise with urgency, so sorting by value orders vacancies by priority.
    /// </summary>
    Low = 1,
    Standard = 2,
    High = 3,
    /// <summary>Top of the set; carries a faster revisit cadence so the anyone-announcement can reach a critical vacancy.</summary>
    Critical = 4,
    Normal = Standard,
    Urgent = Critical,
}
