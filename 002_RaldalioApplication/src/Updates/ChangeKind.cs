namespace Raldalio.Application.Updates;

/// <summary>The five kinds of commit allowed to say something about the change
/// they ship.</summary>
/// <remarks>The names are the wire format and match what the staff app sends;
/// the integer values are this build's own, and are not the wire format.</remarks>
public enum ChangeKind
{
    /// <summary>
    /// Unsorted is zero, so a field never set reads as unsorted rather than as a real kind.
    /// </summary>
    Unsorted = 0,
    Told = 1,
    Held = 2,
    Looks = 3,
    None = 4,
    App = 5
}
