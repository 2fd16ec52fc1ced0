namespace Raldalio.Core.Mail;

/// <summary>
/// An asked line: the message asked, and the user it was asked of.
/// </summary>
public readonly record struct MailAskedLine(int MessageId, int UserId);
