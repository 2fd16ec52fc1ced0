
namespace EvtaRel.UI.Admin;

/// <summary>
/// Holds the fixed list of revocation reasons. The codes are what gets stored on a session, and the
/// titles are what people read. Changing a code's title changes how every past revocation with that
/// code is displayed.
/// </summary>
public static class RevokeReasons
{
    /// <summary>
    /// The single readable word behind a <see cref="MobileSessionRevokeReasons"/> code,
    /// taken from <see cref="All"/>. A code with no entry answers an empty string.
    /// </summary>
    public static string Word(int reason) =>
        All.FirstOrDefault(r => r.Code == reason).Title ?? "";

    /// <summary>The reason list — the dialog's dropdown, in its own order, and the word
    /// an audit entry is written as. Reading both from <see cref="All"/> keeps the
    /// two from drifting apart.</summary>
    public static readonly IReadOnlyList<(int Code, string Title, string Detail)> All =
    [
        (1, "Stolen", "The device is gone and may be in somebody else's hands."),
        (2, "Returned", "The device came back to the organisation."),
        (3, "Superseded", "They have a newer device and this one is finished with."),
        (4, "Terminated", "The person has left."),
        (5, "Policy", "A rule requires it — an audit, a review, a change of role."),
        (6, "Inactivity timeout", "Nothing has called from it in long enough that it should not be trusted."),
    ];
}
