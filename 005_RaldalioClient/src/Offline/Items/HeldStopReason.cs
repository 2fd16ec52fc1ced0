namespace Raldalio.Client.Offline.Items;

/// <summary>The held stop reason values its users name.</summary>
public enum HeldStopReason
{
    NotSent,
    OutcomeUnknown,
    SessionChanged,
    Later,
    ViewingAs,
    Barred,
    NotOnline,
    SignedOut,
    Unreachable,
}
