namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// The set of people the device may see when offline. Each row may or may not
/// have a bundle yet.
/// </summary>
public sealed record CopyDirectory
{
    /// <summary>
    /// People in this device's scope.
    /// </summary>
    public IReadOnlyList<CopyDirectoryRow> Rows { get; init; } = [];
}
