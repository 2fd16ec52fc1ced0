using Raldalio.Application.DTOs.Mail;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The card to show a plan or journal link with — gathered once, built once, then read again for your own
/// and once per recipient. This is the defence in depth under hyperlink-sharing's trust handling: a link
/// whose proceeding has come down, or whose holder has lost their way in, reads as "no way in" instead of
/// reading anyone else's name. Authorisation beyond that is not this
/// module's to decide — the file autonomy lines are respected and their mistakes accepted.
/// </summary>
public interface IMailLinkReader
{
    /// <summary>
    /// The cards for a message's links, keyed by (type, target). Unknown types and links the reader can't use read
    /// the honest "no way in" card, so the card reads as on-letter — a case reward, never a reason to consult a
    /// link the reader can't use. The plan's holder is <b>the named writer</b> (mail-memory-architecture); the
    /// card is one consult, so the page's own person is told. Every read stays inside the caller's tenant.
    /// </summary>
    Task<IReadOnlyDictionary<(string Type, string Target), MailLinkDto>> ReadAsync(
        IReadOnlyCollection<(string Type, string Target)> links, int readerId);

    /// <summary>
    /// Whether this person's plan page resolves for a client — the CLIENT first, then the PLAN (guard 9b).
    /// A gate, not a card — the pages stay the only place any plan word is composed. False also when the login
    /// has no identity.
    /// </summary>
    Task<bool> ReadsPlanJournalsAsync(int clientId, int readerId);
}
