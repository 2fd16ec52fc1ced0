namespace Raldalio.Core.Payroll;

/// <summary>
/// Two checks on a journey's mileage: <c>FarLonger</c>, a route far longer than the straight line
/// between its ends, and <c>Elsewhere</c>, an endpoint that is neither the booked one nor any of
/// the client's places.
/// </summary>
public static class MileageFlags
{
    /// <summary>
    /// More than two and a half times the straight line, and more than ten kilometres over it. A
    /// route under ten kilometres never passes the second test, so short jobs are never flagged.
    /// </summary>
    public const double FarRatio = 2.5;
    /// <summary>
    /// Both tests must pass: with a straight line of 2 km, a 6 km route is three times longer but
    /// only 4 km over, so it isn't flagged; a straight line of 8 km needs a route over 20 km.
    /// </summary>
    public const double FarExtraKm = 10;

    /// <summary>
    /// True when both distances are known and the route is far longer than the straight line.
    /// </summary>
    public static bool FarLonger(decimal? routeKm, double? straightKm)
        => routeKm is { } k && straightKm is { } s && (double)k > s * FarRatio && (double)k - s > FarExtraKm;

    /// <summary>
    /// True when the stated endpoint is known, differs from the booked one, and is none of the
    /// client's places.
    /// </summary>
    public static bool Elsewhere(int? said, int? booked, IReadOnlySet<int> clientPlaces)
        => said is int s && s != booked && !clientPlaces.Contains(s);
}
