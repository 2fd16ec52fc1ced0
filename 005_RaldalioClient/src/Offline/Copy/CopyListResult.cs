namespace Raldalio.Client.Offline.Copy;

/// <summary>The copy list result values its users name.</summary>
public enum CopyListResult
{
    Kept,
    Unchanged,
    Full,
    NotKept,
    NotHonoured,
    NotEnrolled,
    NoSession,
    ViewingAs,
    Off,
}
