using Raldalio.Application.DTOs.Mail;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Mail Compose — the offline writing assistant. Symbols come from the curated word list
/// and the positive/negative charts on the compose page.
/// Application speaks strings and nothing else: the HTTP status mapping is the host's application error
/// translator.
/// </summary>
public interface IMailAssistService
{
    /// <summary>The draft's own length limit — writing down is the cheap failure mode, so a check past it is
    /// clear rather than silent history. A draft up to here checks eagerly, on pausing.</summary>
    public const int MaxLength = 20000;

    /// <summary>
    /// The symbols the words in the draft call for, the offending phrases with their suggested
    /// alternatives, and the person's own words written into the brief — one list, grid first.
    /// </summary>
    Task<MailAssistResultDto> AssistAsync(MailAssistRequest request, CancellationToken cancellationToken = default);
}
