using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Mail;

/// <summary>
/// One party to a piece of mail, with the one thing resolving it needs about them: whether they are a
/// client — clients see each other's mail; staff does not from a client's.
/// </summary>
/// <param name="IsClient">The party is a client; otherwise staff.</param>
/// <param name="Managers">Whom the client was put with — who manages or serves them (<c>Client_SettingManager</c>, <c>Client_SettingAgent</c>); for clients only — who delegate the work and watch it. They may see every piece of mail the person serves, parties of it included, though no «<c>all staff</c>» budget (<see cref="MailReach"/>, <c>StaffReach</c>).</param>
public sealed record MailParty(int UserId, bool IsClient, IReadOnlySet<int> Managers)
{
    /// <summary>
    /// Staff parties always get the same shared empty set, so no allocation per call; only clients
    /// carry managers.
    /// </summary>
    public static MailParty Staff(int userId) => new(userId, false, Nobody);
    /// <summary>
    /// The managers are copied into a new set, so later changes to the caller's sequence do not
    /// reach the party.
    /// </summary>
    public static MailParty Client(int userId, IEnumerable<int> managers) => new(userId, true, managers.ToHashSet());

    /// <summary>
    /// Read-only view of one empty set shared by every staff party.
    /// </summary>
    private static readonly IReadOnlySet<int> Nobody = new HashSet<int>();
}
