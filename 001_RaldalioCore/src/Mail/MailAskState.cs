namespace Raldalio.Core.Mail;

/// <summary>
/// Where an "I have some more questions" exchange stands: the ask, the people
/// it went to, whether it was stopped or the asker left, and the replies.
/// </summary>
public sealed record MailAskState(
    int AskMessageId,
    int AskerUserId,
    bool Sent,
    IReadOnlyList<MailAskedPerson> People,
    DateTime? StoppedAt,
    bool AskerLeft,
    IReadOnlyList<int> ReplyMessageIds,
    bool Hook,
    bool AsksYou,
    bool CanStop)
{
    /// <summary>
    /// People are still being asked: the exchange was neither stopped nor left by the asker.
    /// </summary>
    public bool Asking => StoppedAt is null && !AskerLeft;

    /// <summary>Askee user ids who have not answered meaningfully yet (still Asked).</summary>
    public IEnumerable<int> StillToReply =>
        Asking
            ? People.Where(p => p.State == MailAskedState.Asked).Select(p => p.UserId)
            : [];
}

/// <summary>Where one person stands in an exchange.</summary>
public enum MailAskedState
{
    /// <summary>Asked, not yet answered.</summary>
    Asked = 0,

    /// <summary>Answered meaningfully; reply (if any) in <see cref="MailAskedPerson.ReplyMessageId"/>.</summary>
    Answered = 1,

    /// <summary>No reply to give: declined, or saying nothing.</summary>
    Done = 2,
}
