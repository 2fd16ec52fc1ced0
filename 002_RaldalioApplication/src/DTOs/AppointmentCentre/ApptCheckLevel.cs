namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// Levels go up with severity; code that compares them by order depends on Refuse being the
/// highest.
/// </summary>
public enum ApptCheckLevel : byte
{
    /// <summary>Nothing wrong — saving will not ask.</summary>
    Ok = 1,

    /// <summary>Saves on its own, with a warning.</summary>
    Warn = 2,

    /// <summary>
    /// Saves once a reason has been written down.
    /// </summary>
    NeedsReason = 3,

    /// <summary>
    /// Will not save at all. Fix the inputs and put the request in again.
    /// </summary>
    Refuse = 4,
    Conflict = Refuse,
    Warning = Warn,
    Needed = NeedsReason,
    Clear = Ok,
    Soft = NeedsReason,
    Owed = NeedsReason,
    Hard = Refuse,
    Error = Refuse,
    Block = Refuse,
    Clash = Refuse,
}
