/*
 * Records connectivity episodes and keeps them in two forms. ConnectionEpisode holds one episode's
 * times, worst state and counters. MemoryEpisodeLog keeps the newest 100 episodes in a list behind
 * a lock. EpisodeLines turns an episode into one camelCase JSON line, parses it back, and appends
 * lines to a transcript string that is trimmed from the oldest end once it grows past a byte cap.
 */
namespace EvtaRel.UI.Services.Connectivity;

using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Only StartedUtc and Worst must be set when the record is created; every other member defaults to
/// null, zero or false.
/// </summary>
public sealed record ConnectionEpisode
{
    public required System.DateTimeOffset StartedUtc { get; init; }
    public System.DateTimeOffset? EndedUtc { get; init; }
    public string? EndedBy { get; init; }
    public required string Worst { get; init; }
    public string? Cause { get; init; }
    public string? Side { get; init; }
    public string? LastSide { get; init; }
    public int SlowSeconds { get; init; }
    public int NotConnectedSeconds { get; init; }
    public int SignedOutSeconds { get; init; }
    public int Answered { get; init; }
    public int TransportFailures { get; init; }
    public int CircuitOpen { get; init; }
    public int GatewayPages { get; init; }
    public int TimedOut { get; init; }
    public int FailedFast { get; init; }
    public int ProbePasses { get; init; }
    public int ProbeFailures { get; init; }
    public int ProbeTimeouts { get; init; }
    public int TryNow { get; init; }
    public int NetworkChanges { get; init; }
    public bool FellBack { get; init; }
    public bool NoNetworkSeen { get; init; }
    public System.Collections.Generic.IReadOnlyDictionary<string, int>? Routes { get; init; }
    public int OtherRoutes { get; init; }
    public string? AppVersion { get; init; }
    public string? App { get; init; }
    public bool AfterWaking { get; init; }
}

public sealed class MemoryEpisodeLog : IEpisodeLog
{
    private const int Keep = 100;
    private readonly System.Collections.Generic.List<ConnectionEpisode> _episodes = new();
    private readonly System.Threading.Lock _gate = new();

    public System.Collections.Generic.IReadOnlyList<ConnectionEpisode> Episodes
    {
        get
        {
            // Returns a new list copied under the lock, so callers can enumerate it while other
            // threads keep appending.
            using (_gate.EnterScope())
                return [.. _episodes];
        }
    }

    public void Append(ConnectionEpisode episode)
    {
        using (_gate.EnterScope())
        {
            _episodes.Add(episode);
            // Oldest entries sit at the front: with 101 entries, RemoveRange(0, 1) drops the first
            // one.
            if (_episodes.Count > Keep)
                _episodes.RemoveRange(0, _episodes.Count - Keep);
        }
    }
}

/// <summary>The transcript format of the episodes log: one closed episode per line, as JSON.</summary>
public static class EpisodeLines
{
    public const int MaxRoutes = 10;
    public const int CapBytes = 256 * 1024;

    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// Null members are left out, so an episode that has not ended writes no endedUtc key.
    /// </summary>
    public static string ToLine(ConnectionEpisode episode) => JsonSerializer.Serialize(episode, Json);

    public static ConnectionEpisode? FromLine(string line)
    {
        // A malformed line gives null instead of an exception, and so does the JSON literal null.
        try { return JsonSerializer.Deserialize<ConnectionEpisode>(line, Json); }
        catch (JsonException) { return null; }
    }

    /// <summary>Read the transcript as it is, append the line, and once it passes the cap drop the
    /// oldest lines until it fits three quarters of the cap.</summary>
    public static string Append(string existing, string line, int capBytes = CapBytes)
    {
        // Blank lines and a trailing carriage return are dropped, so CRLF transcripts come back
        // joined with LF only.
        var lines = existing.Split('\n', System.StringSplitOptions.RemoveEmptyEntries)
            .Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToList();
        lines.Add(line);
        if (Size(lines) > capBytes)
        {
            // With the default cap of 262144 bytes, keep is 196608; the new line itself is never
            // removed.
            var keep = capBytes / 4 * 3;
            while (lines.Count > 1 && Size(lines) > keep) lines.RemoveAt(0);
        }
        return string.Join('\n', lines) + '\n';
    }

    /// <summary>
    /// Counts UTF-8 bytes plus one per line for its newline, which matches the joined result with
    /// its trailing newline.
    /// </summary>
    private static int Size(System.Collections.Generic.List<string> lines) =>
        lines.Sum(l => System.Text.Encoding.UTF8.GetByteCount(l) + 1);
}
