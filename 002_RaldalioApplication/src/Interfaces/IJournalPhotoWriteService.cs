using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Attaching and removing pictures on journals — a split of IJournalWriteService on purpose, so the
/// callers of that interface keep compiling unchanged.
/// </summary>
public interface IJournalPhotoWriteService
{
    /// <summary>
    /// Attach one or more photos to a journal. Editable states only, like every other amend — a
    /// returned journal too (the fix IS the photo). Writer's licence; journals with no photo asked
    /// for are untouched.
    /// </summary>
    Task<JournalPhotoWriteOutcome> AttachAsync(int journalId, IReadOnlyList<JournalPhotoUpload> photos, CancellationToken ct = default);

    /// <summary>
    /// Remove attached pictures — named ids only, and ONLY at a modifiable journal (draft or
    /// returned); a submitted one keeps its evidence whole. Returns how many went.
    /// </summary>
    Task<int> RemoveAsync(int journalId, IReadOnlyCollection<int> photoIds, CancellationToken ct = default);

    /// <summary>
    /// The remaining picture ids, in upload order. Lets a caller snapshot "which to remove" BEFORE
    /// attaching more, so save-then-remove can never delete the picture just attached.
    /// </summary>
    Task<List<int>> PhotoIdsAsync(int journalId, CancellationToken ct = default);
}
