using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

/// <summary>The Words rule for a shift's start or finish.</summary>
public static class DetailPlaceAt
{
    /// <summary>
    /// Picked to hold the map search; it has no "t:" prefix and is not a number, so Request can
    /// tell it apart from the other values.
    /// </summary>
    public const string MapValue = "map";

    /// <summary>
    /// The "t:" prefix marks a tap spot; Request strips exactly these two characters, so "t:" +
    /// "A7" sends TapId "A7".
    /// </summary>
    public static string TapValue(string tapId) => "t:" + tapId;
    /// <summary>
    /// Invariant culture keeps the value parseable by Request's invariant int.TryParse whatever the
    /// user's culture.
    /// </summary>
    public static string Id(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public static string Label(bool finished) => finished ? "Finished at" : "Started at";

    /// <summary>The rostered end, with its place when one is booked.</summary>
    public static string Rostered(ApptPlaceAtDto at)
        => string.IsNullOrEmpty(at.Booked) ? "Rostered" : "Rostered: " + at.Booked;

    /// <summary>The input's value: a number, a tap spot's id, or nothing.</summary>
    public static string Value(ApptPlaceAtDto at) => at.PlaceId.HasValue
        ? (at.SaidStands && at.Said is { } said ? DetailPlaceAt.TapValue(said.TapId) : DetailPlaceAt.Id(at.PlaceId.Value))
        : "";

    /// <summary>What the end was called in the clock, when there is something to call it.</summary>
    public static string Words(ApptPlaceAtDto at) => at.PlaceId.HasValue
        ? (at.SaidStands && at.Said is { } said ? DetailMileage.GivenLabel(said) : at.Words ?? "Another place")
        : Rostered(at);

    /// <summary>The other end, named only where both ends were rostered at the same
    /// place.</summary>
    public static (int Id, string Label)? OtherEnd(ApptKmOptionsDto k, bool finished)
    {
        // Finished compares against the start and the start against the finish, so each end only
        // ever names the opposite one.
        var other = finished ? k.StartedAt : k.FinishedAt;
        var mine = finished ? k.FinishedAt : k.StartedAt;
        // A null or missing booked id never matches, even when both ends lack one, so two unbooked
        // ends offer no other end.
        if (other is null || other.BookedId is null || other.BookedId != mine?.BookedId)
            return null;
        var label = finished ? "The meeting place" : "The end meeting place";
        return (other.BookedId.Value, string.IsNullOrEmpty(other.Booked) ? label : label + ": " + other.Booked);
    }

    /// <summary>The worker's own place, kept when neither the other end nor the
    /// offered places already name it.</summary>
    public static (int Id, string Label)? Kept(ApptKmOptionsDto k, ApptPlaceAtDto at, bool finished)
    {
        // Nothing is kept when there is no place or when a tap spot stands, since Value then gives
        // a "t:" value, not the number.
        if (at.PlaceId is not { } id || at.SaidStands)
            return null;
        // Skipped when the other end already offers the same id, so the list never shows one place
        // twice.
        if (OtherEnd(k, finished)?.Id == id)
            return null;
        if (k.Places.Any(p => p.Id == id))
            return null;
        return (id, at.Words ?? "Another place");
    }

    /// <summary>The change to send for the chosen value: an address found on the map,
    /// a tap spot, or a place by number; nothing when the value is unchanged or the map
    /// found nothing.</summary>
    public static ApptPlaceAtRequest? Request(string key, int version, ApptPlaceAtDto at, bool finished, string value, string? found)
    {
        // The map value is checked before comparing with the current value, so a map choice always
        // sends the found address, trimmed.
        if (value == DetailPlaceAt.MapValue)
            return string.IsNullOrWhiteSpace(found)
                ? null
                : new() { Key = key, Version = version, Finished = finished, Address = found!.Trim() };
        // Choosing the value already shown sends nothing.
        if (value == DetailPlaceAt.Value(at))
            return null;
        // A value that is neither "t:" nor an invariant integer sends a request with a null
        // PlaceId.
        return value.StartsWith("t:", StringComparison.Ordinal)
            ? new() { Key = key, Version = version, Finished = finished, TapId = value[2..] }
            : new() { Key = key, Version = version, Finished = finished,
                PlaceId = int.TryParse(value, System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out var pid) ? pid : null };
    }
}
