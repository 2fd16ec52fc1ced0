namespace Raldalio.Core.Mail;

/// <summary>An alert a person already has about a thread: when it was made, and whether and when it was read.</summary>
public sealed record MailAlertLine(int UserId, DateTime CreatedAt, bool Read, DateTime? ReadAt);
