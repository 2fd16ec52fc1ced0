namespace Raldalio.Client;

/// <summary>The session over reason values its users name.</summary>
public enum SessionOverReason
{
    Unknown,
    Blocked,
    Removed,
    Ended,
    OpenedElsewhere,
    Unspecified,
}
