namespace Raldalio.Application.Interfaces;

/// <summary>
/// How the application layer tells a conducted meeting's room something changed — the one channel
/// for a proceeding: write least (one fact per change, the version the room already holds),
/// and read back only what the room won't have asked for. The hub lives in the API host, which
/// Application never references; an implementation there pushes to the room's group
/// across speakers.
/// </summary>
public interface IMeetingBroadcaster
{
    /// <summary>
    /// The proceeding's state version has moved — an agenda item edited, a round opened or closed, a chair
    /// taken back, a proceeding ended, an error corrected. Connected rooms ask for themselves.
    /// </summary>
    Task StateChangedAsync(string roomCode, int version);
}
