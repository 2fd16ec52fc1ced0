namespace Raldalio.Application.DTOs.Access;

/// <summary>
/// A session's status, as the API speaks it: the number on the row, not
/// the wording and not the enum.
/// </summary>
public static class SessionStatuses
{
    /// <summary>
    /// These numbers are what the row holds, so never renumber them; a new status needs a new
    /// number.
    /// </summary>
    public const int Active = 0;
    public const int Revoked = 1;
    public const int Expired = 2;

    /// <summary>Signed out by the person.</summary>
    public const int SignedOut = 3;
}
