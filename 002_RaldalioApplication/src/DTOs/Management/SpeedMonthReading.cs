namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Monthly readings of the four pages: loads, lags, sittings and connections.
/// </summary>
public sealed record SpeedMonthReading(
    bool Ready,
    int Months,
    IReadOnlyList<SpeedMonthRow<ScreenLoadRow>> Loads,
    IReadOnlyList<SpeedMonthRow<ScreenLagRow>> Lags,
    IReadOnlyList<SpeedMonthRow<SittingHourRow>> Sittings,
    IReadOnlyList<SpeedMonthRow<ConnectionRow>> Connections)
{
    /// <summary>Result placeholder before the readings are in.</summary>
    public static SpeedMonthReading NotReady(int months)
        => new(false, months, Array.Empty<SpeedMonthRow<ScreenLoadRow>>(),
               Array.Empty<SpeedMonthRow<ScreenLagRow>>(),
               Array.Empty<SpeedMonthRow<SittingHourRow>>(),
               Array.Empty<SpeedMonthRow<ConnectionRow>>());
}

/// <summary>
/// One calendar month of one of the four pages.
/// </summary>
public sealed record SpeedMonthRow<TRow>(
    DateTime Month,
    TRow Row);
