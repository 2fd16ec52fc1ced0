namespace Raldalio.Core.Mail;

/// <summary>
/// A reply to an asked line: the reply's message, the asked message it answers, and whether it
/// was carried.
/// </summary>
public readonly record struct MailReplyLine(int ReplyMessageId, int AskMessageId, bool Carried);
