namespace Raldalio.Application.Interfaces;

/// <summary>Where people physically are during a day's shift, per site, for the rota.</summary>
public interface IPlaceOccupancy
{
    /// <summary>
    /// Each client's current <b>room</b> - their day-to-day address. AWAY records
    /// are annotations on top, surfaced as BDM's "NOT FOUND" leaf; they never remove anyone.
    /// </summary>
    Task<IReadOnlyList<PlaceOccupant>> OccupantsAsync(int placeId, DateTime day);

    /// <summary>
    /// Null means the client has no place on that day. PlacesOfAsync relies on this to drop them.
    /// </summary>
    Task<int?> PlaceOfAsync(int clientId, DateTime day);

    /// <summary>Each listed client's place today (those with one). The rota's "who are we covering" read.</summary>
    async Task<IReadOnlyDictionary<int, int>> PlacesOfAsync(
        IReadOnlyCollection<int> clientIds, DateTime day)
    {
        var found = new Dictionary<int, int>();
        foreach (var id in clientIds)
        {
            // Makes one awaited call per id in turn, not a batch. An empty input returns an empty
            // dictionary.
            var place = await PlaceOfAsync(id, day);
            // Clients with no place that day are left out rather than mapped to a placeholder. A
            // duplicate id just overwrites the same key with the same answer.
            if (place is not null) found[id] = place.Value;
        }
        return found;
    }
}

/// <summary>One member of a site's occupancy: who is in their room right now, and any leave note.</summary>
public sealed record PlaceOccupant(int ClientId, string Room, bool AwayNow, string? AwayReason);

/// <summary>
/// MinOnSite defaults to 1 when the caller leaves it out. Site is optional and null by default.
/// </summary>
public sealed record RosterHouse(
    int HouseId,
    string Name,
    string? ShortCode,
    int PlaceId,
    RosterSite? Site = null,
    int MinOnSite = 1);

/// <summary>The phone's device token report, carrying the side the caller should act on.</summary>
public sealed record PhonePushTokenAnswer(PhonePushTokenOutcome Outcome, bool Sending);
