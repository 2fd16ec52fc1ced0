namespace Raldalio.Core.Roster;

/// <summary>How a session is reached by phone (decision 5.33.3 (15b, 4 Oct 2012 review item 22)).
/// Stored 1-2 (5.33.3) — never renumber.</summary>
public enum SupervisionByPhone : byte
{
    /// <summary>
    /// These are stored values and must not be renumbered.
    /// </summary>
    NotOffered = 1, TapFromAnywhere = 2,
}
