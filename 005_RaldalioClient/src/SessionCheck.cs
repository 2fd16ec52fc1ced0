namespace Raldalio.Client;

/// <summary>The session check values its users name.</summary>
public enum SessionCheck
{
    Unknown,
    NoSession,
    Ended,
    Open,
    NotOurs = Ended,
    StillOurs = Open,
}
