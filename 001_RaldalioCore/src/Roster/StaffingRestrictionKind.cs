namespace Raldalio.Core.Roster;

/// <summary>The authorisation system's one power today (vacancies PS2.3; D19.7 in the editor).</summary>
public enum StaffingRestrictionKind : byte
{
    /// <summary>
    /// This is the only kind, and it starts at 1.
    /// </summary>
    ExcludeWorker = 1,
}
