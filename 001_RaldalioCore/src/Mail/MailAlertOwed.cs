namespace Raldalio.Core.Mail;

/// <summary>An alert a person is owed: for which line, and who sent it.</summary>
public sealed record MailAlertOwed(int UserId, int LineId, int SenderUserId);
