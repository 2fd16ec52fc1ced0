namespace Raldalio.Core.Mail;

/// <summary>
/// A stop on an asked line, and when it was stopped.
/// </summary>
public readonly record struct MailStopLine(int AskMessageId, DateTime StoppedAt);
