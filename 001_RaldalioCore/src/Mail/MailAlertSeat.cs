namespace Raldalio.Core.Mail;

/// <summary>A person's seat on a thread, and when they last read it.</summary>
public sealed record MailAlertSeat(int UserId, DateTime? LastReadAt);
