namespace Raldalio.Application.DTOs.Connectivity;

/// <summary>
/// What the server knows about its own connectivity - sent live, because guessing on
/// either side is what turns a blip into five minutes of lost work.
/// </summary>
public sealed record ConnectivityReport(
    /// ok | pool-starting | unavailable
    string Session,
    /// answering | not-answering | not-checked | unknown
    string Database,
    DateTime ServerTimeUtc,
    /// An absolute limit - the tenant's, or the host's for the control database - not a
    /// momentary blip. Retrying on this loses work slowly instead of quickly.
    bool HardWindow = false,
    DateTime? HardWindowEndsUtc = null)
{
    // The values of Database.
    public const string Answering = "answering";
    /// <summary>
    /// The Database values besides Answering; a client should treat any string outside these four
    /// as Unknown.
    /// </summary>
    public const string NotAnswering = "not-answering";
    public const string NotChecked = "not-checked";
    public const string Unknown = "unknown";
}
