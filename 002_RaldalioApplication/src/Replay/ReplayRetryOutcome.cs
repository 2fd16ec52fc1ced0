using System.Text.Json.Serialization;

namespace Raldalio.Application.Replay;

/// <summary>
/// What a retry of a request would meet: nothing said, or a replay window that is retired, where
/// no retry can find what became of the first send.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ReplayRetryOutcome
{
    None,
    Retired,
}
