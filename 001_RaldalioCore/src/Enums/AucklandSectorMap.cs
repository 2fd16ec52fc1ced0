namespace Raldalio.Core.Enums;

/// <summary>
/// Places a coordinate in one of the five Auckland districts.
/// </summary>
public static class AucklandSectorMap
{
    /// <summary>
    /// These bounds are compared in order by ToDistrictName, so changing one can move points
    /// between districts beyond the one its name suggests.
    /// </summary>
    private const decimal WhauLongitude = 174.70m;
    private const decimal WestNorthernLimit = -36.78m;
    private const decimal HarbourLatitude = -36.84m;
    private const decimal SouthernLatitude = -36.94m;
    private const decimal TamakiLongitude = 174.85m;

    /// <summary>
    /// The Auckland district name for a latitude and longitude, or null when
    /// either is missing. Points that fall in no other district read Central.
    /// </summary>
    public static string? ToDistrictName(decimal? latitude, decimal? longitude)
    {
        // Both coordinates are needed, and a single missing value gives null rather than a guess.
        if (latitude is not { } lat || longitude is not { } lon) return null;

        // West is tested first, so the west side is not left to fall into
        // North or South.
        if (lon <= WhauLongitude && lat <= WestNorthernLimit) return "Auckland West";

        // Outside the west box, anything at or north of the harbour line is North regardless of
        // longitude. For example, -36.80, 174.90 reads North, not East.
        if (lat >= HarbourLatitude) return "Auckland North";
        if (lat <= SouthernLatitude) return "Auckland South";
        // East applies only between the harbour and southern lines, so -36.90, 174.90 reads East
        // while -36.95, 174.90 reads South.
        if (lon >= TamakiLongitude) return "Auckland East";
        return "Auckland Central";
    }
}
