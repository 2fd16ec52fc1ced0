using Raldalio.Application.DTOs.Mail;

namespace Raldalio.Application.Interfaces;

/// <summary>Mail attachments — the staging box and its bytes. Multi-part request reading is
/// the host's concern; what THIS file holds across turns is the data: a row, a stored file, an audit entry.</summary>
public interface IMailFileService
{
    /// <summary>
    /// Take a file in — a drop in the pane or an OS-clipboard paste. The stored name is opaque and the
    /// uploader's file name is never turned into a path. Refused past the per-file ceiling or when
    /// the staging box has filled; the bytes and their count are read back, never the caller's numbers.
    /// </summary>
    Task<MailFileDto> AttachAsync(string fileName, Stream content, CancellationToken cancellationToken = default);

    /// <summary>Take a file back out of the staging box — the file and its row. False when it isn't yours
    /// or isn't staged any more (sent since).</summary>
    Task<bool> RemoveAsync(int id, CancellationToken cancellationToken = default);

    /// <summary>Read a file back for a recipient — or for you, previewing what you've staged. Null when
    /// it isn't yours (mail-recipient side). <paramref name="preview"/> serves a picture INLINE
    /// — RTE drafts show their images (every other file opens aside); every other type the same headered
    /// vocabulary decides the when. Opening audits a standalone file; reading a picture does not.</summary>
    Task<MailFileContentDto?> OpenAsync(int id, bool preview, CancellationToken cancellationToken = default);

    /// <summary>Remove every staged file untouched past its day — no file outlives a stop AskToFile is waiting on.</summary>
    Task SweepAsync(CancellationToken cancellationToken = default);
}
