namespace Raldalio.Core.Mail;

/// <summary>
/// One file a mail message carries.
/// </summary>
public sealed record MailFileLine(
    int Id,
    int? MessageId,
    int UploadedByUserId,
    DateTime? ExpiresAt);
