namespace Raldalio.Core.Mail;

/// <summary>
/// A seat: the user holding it, and whether they are on now.
/// </summary>
public readonly record struct MailSeatLine(int UserId, bool OnNow);
