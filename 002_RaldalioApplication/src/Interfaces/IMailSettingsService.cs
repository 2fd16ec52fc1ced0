using Raldalio.Application.DTOs.Mail;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The mail account's own settings: sender identity, and Generic SMTP carrying it out. The background
/// sweep that actually sends lives in the host, which Application never sees.
/// </summary>
public interface IMailSettingsService
{
    /// <summary>The settings page's reading copy. Never a secret back — only whether one is stored.</summary>
    Task<MailSettingsDto> GetAsync(CancellationToken ct = default);

    /// <summary>Persist the changes. The secret is encrypted here and goes back to disk as ciphertext only;
    /// a blank secret keeps the one already stored. Settings save never changes identity state.</summary>
    Task<MailSettingsDto> SaveAsync(UpdateMailSettingsRequest request, CancellationToken ct = default);
}
