using Raldalio.Application.DTOs.Plan;
using Raldalio.Core;

namespace Raldalio.Client.Offline.Items;

/// <summary>The sizes an entry held for the far side may be, decided before it is kept rather than
/// when it is sent.</summary>
public static class HeldItemLimits
{
    /// <summary>What one entry's pictures may come to together (24 MB).</summary>
    public const long MaxJournalPhotoBytes = 24L * 1024 * 1024;

    /// <summary>What one account's kept entries may come to (200 MB).</summary>
    public const long MaxAccountBytes = 200L * 1024 * 1024;

    /// <summary>Free space a kept wait is left behind with, so the disk is never filled exactly.</summary>
    public const long FreeSpaceMargin = 50L * 1024 * 1024;

    /// <summary>Why an entry's pictures cannot be kept, or that they can.</summary>
    /// <remarks>Each picture is checked first; then the pictures together must not come to more than
    /// <see cref="MaxJournalPhotoBytes"/>.</remarks>
    public static string? JournalProblem(CreateJournalRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Null photos are treated as none, and an entry without photos has nothing to check.
        var photos = request.Photos ?? [];
        if (photos.Count == 0)
            return null;

        // Each photo is checked on its own before the total is taken, so a single bad photo is
        // reported by its own rule.
        var problem = JournalPhotoRules.CheckAll(from photo in photos select photo.Base64Data);
        if (problem != null)
            return problem;

        // The total counts decoded bytes, not base64 text; a photo that will not decode counts as
        // zero. For example, three 8 MB photos come to exactly 24 MB and pass.
        var total = photos.Sum(photo => JournalPhotoRules.Decode(photo.Base64Data)?.Length ?? 0L);
        return total <= MaxJournalPhotoBytes
            ? null
            : "The photos are too large to keep with this entry. Take fewer, or smaller ones.";
    }
}
