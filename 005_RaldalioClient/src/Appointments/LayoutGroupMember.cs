namespace Raldalio.Client.Appointments;

/// <summary>
/// One column in a group browse.
/// </summary>
/// <param name="Key">The member's key, as a string.</param>
/// <param name="Start">When the member's time starts.</param>
/// <param name="End">When the member's time ends.</param>
/// <param name="KindName">Its booking kind.</param>
/// <param name="KindColour">Its booking kind's colour.</param>
public sealed record LayoutGroupMember(
    string Key,
    DateTime Start,
    DateTime End,
    string KindName,
    string KindColour);
