namespace Raldalio.Client.Shell;

/// <summary>What a maintenance list is allowed to offer as its notification choice.
///
/// Two kinds of list only: absorbing a rate change (one row in, two or three rows out) and filling
/// the days a period left empty. Anything else would carry a switch the server cannot act on.
///
/// <para><b>The switch overrides nothing.</b> <paramref name="Switches"/> says the list exposes the
/// choice at all. <paramref name="Kinds"/> narrows which channels the server may be asked to call —
/// still a <i>presentation</i> limit, not the security boundary: any other client could send a
/// wider set, and the server honours the granting rule's own kinds. It decides WHICH channels fire;
/// it must not decide WHO is told; and it cannot add a channel the rule's kind does not reach.</para>
///
/// <para><b>An override that says something happened must never fail to send what it names.</b>
/// <paramref name="Locked"/> holds channels the override has sent or is sending and that the list
/// no longer offers. Their switches stay forced on and disabled.</para></summary>
public sealed record NotificationChoice(
    bool Switches, IReadOnlyList<string> Kinds, IReadOnlyList<string>? Locked = null)
{
    /// <summary>
    /// A null Locked list means no channel is locked.
    /// </summary>
    public bool IsLocked(string kind) => Locked is { } l && l.Contains(kind);
}
