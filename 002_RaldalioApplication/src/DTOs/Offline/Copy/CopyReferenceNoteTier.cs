namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// A visibility tier. <c>Id</c> is the value a note stores; <c>Name</c> is what
/// the device shows.
/// </summary>
public sealed record CopyReferenceNoteTier
{
    /// <summary>Server-assigned tier id.</summary>
    public int Id { get; init; }

    /// <summary>Display name as of the copy mint.</summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>Server-side rank.</summary>
    public int Rank { get; init; }
}
