namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>A note category. Id is what the server returns; Name is what the device shows.</summary>
public sealed record CopyReferenceNoteCategory
{
    /// <summary>Server-assigned category id.</summary>
    public int Id { get; init; }

    /// <summary>Display name as of the copy mint.</summary>
    public string Name { get; init; } = string.Empty;
}
