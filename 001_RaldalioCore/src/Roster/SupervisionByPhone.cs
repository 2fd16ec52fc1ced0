namespace Raldalio.Core.Roster;

/// <summary>How a session is reached by phone.
/// Stored 1-2 — never renumber.</summary>
public enum SupervisionByPhone : byte
{
    /// <summary>
    /// These are stored values and must not be renumbered.
    /// </summary>
    NotOffered = 1, TapFromAnywhere = 2,
}
