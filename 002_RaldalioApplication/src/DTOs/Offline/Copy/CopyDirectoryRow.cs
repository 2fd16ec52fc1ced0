namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// One person the device may read when offline.
/// </summary>
public sealed record CopyDirectoryRow
{
    /// <summary>Server id of the person.</summary>
    public int PersonId { get; init; }

    /// <summary>The kind of person. <c>"client"</c> by default.</summary>
    public string Kind { get; init; } = "client";

    /// <summary>Given name.</summary>
    public string FirstName { get; init; } = string.Empty;

    /// <summary>Family name.</summary>
    public string LastName { get; init; } = string.Empty;

    /// <summary>
    /// The name a device should show.
    /// </summary>
    public string PreferredName { get; init; } = string.Empty;

    /// <summary>
    /// The full name as sent by the server.
    /// </summary>
    public string FullName { get; init; } = string.Empty;

    /// <summary>
    /// The client's number.
    /// </summary>
    public string? ClientNumber { get; init; }

    /// <summary>
    /// The client's health number. <c>null</c> where none is recorded.
    /// </summary>
    public string? NHINumber { get; init; }

    /// <summary>
    /// The role name of the person's position.
    /// </summary>
    public string PositionName { get; init; } = string.Empty;

    /// <summary>Team ids.</summary>
    public IReadOnlyList<int> TeamIds { get; init; } = [];

    /// <summary>Team names, parallel to <see cref="TeamIds"/> by position.</summary>
    public IReadOnlyList<string> TeamNames { get; init; } = [];

    /// <summary>
    /// A telephone number. <c>null</c> where none is recorded.
    /// </summary>
    public string? WorkPhone { get; init; }

    /// <summary>
    /// Whether a bundle is available for this person.
    /// </summary>
    public bool HasBundle { get; init; }

    /// <summary>
    /// The scope clause that admitted this row. Opaque.
    /// </summary>
    public string Why { get; init; } = "led";
}
