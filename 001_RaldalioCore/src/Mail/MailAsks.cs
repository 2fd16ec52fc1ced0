namespace Raldalio.Core.Mail;

/// <summary>
/// Everything the "former recipients" panel needs for one conversation: what was
/// asked, what came back, where it was stopped, and the seats.
/// </summary>
public sealed record MailAsks(
    IReadOnlyCollection<MailAskedLine> Asked,
    IReadOnlyCollection<MailReplyLine> Replies,
    IReadOnlyCollection<MailStopLine> Stops,
    IReadOnlyCollection<MailSeatLine> Seats)
{
    /// <summary>Nothing happened here at all.</summary>
    public static readonly MailAsks None = new([], [], [], []);
}

/// <summary>One person asked in an exchange and where they stand.</summary>
/// <param name="ReplyMessageId">The message id of this person's reply, if any.</param>
public readonly record struct MailAskedPerson(
    int UserId,
    MailAskedState State,
    int? ReplyMessageId = null,
    bool Pending = false,
    bool Carried = false);
