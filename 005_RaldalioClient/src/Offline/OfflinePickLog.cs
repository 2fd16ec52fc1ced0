using System.Text.Json.Serialization;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline;

/// <summary>
/// One pick, as the screen needs it: the name, and when it was chosen.
/// </summary>
/// <param name="Name">What was picked.</param>
/// <param name="PickedAtUtc">When it was picked, in UTC.</param>
public sealed record OfflinePickEntry(
    [property: JsonConverter(typeof(CopyNameConverter))] string Name,
    [property: JsonConverter(typeof(CopyUtcConverter))] DateTime PickedAtUtc);

/// <summary>
/// The recorded recent picks.
/// </summary>
public sealed record OfflineRecentRecord
{
    /// <summary>The recorded picks.</summary>
    public IReadOnlyList<CopyRecentOpen> Opens { get; init; } = [];
}
