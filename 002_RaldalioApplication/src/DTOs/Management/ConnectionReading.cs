namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Last contact with each computer, one row per device.
/// </summary>
public sealed record ConnectionReading(
    int Days,
    bool Ready,
    IReadOnlyList<ConnectionRow> Computers,
    int Batches,
    DateTime? NewestUtc)
{
    /// <summary>Result placeholder before the requests have been read.</summary>
    public static ConnectionReading NotReady(int days)
        => new(days, false, Array.Empty<ConnectionRow>(), 0, null);
}
