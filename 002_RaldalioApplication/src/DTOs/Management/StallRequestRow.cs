namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// One grouped slow-request fingerprint: a normalized route, how often it has run,
/// and its slowest moment. Rows arrive pre-grouped and pre-ranked by slowest ms —
/// the client never re-parses URLs or re-derives the ranking.
/// </summary>
public sealed record StallRequestRow(
    string Route,
    int Calls,
    int SlowestMs);
