using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Reading one journal photo. Kept off IJournalWriteService.
/// </summary>
public interface IJournalPhotoService
{
    /// <summary>
    /// One photo's bytes, or null when there's none to read — no id, not at this site, row gone.
    /// Null, not a throw: the endpoint maps it to a 404, so an untrusted viewer never learns which it was.
    /// </summary>
    Task<JournalPhotoDto?> GetAsync(int photoId, CancellationToken ct = default);
}
