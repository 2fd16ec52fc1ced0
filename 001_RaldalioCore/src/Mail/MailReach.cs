using System.Collections.Generic;

namespace Raldalio.Core.Mail;

/// <summary>
/// Which branch offices a piece of mail shows up among, for one person reading it — and whether
/// that person may talk to those offices one by one or is walled off between offices. Pure data: cheap
/// per record, while who a branch serves and <see cref="ClientsApart"/> are decided once, for the
/// whole account.
/// </summary>
public sealed record MailReach(IReadOnlyList<MailBranch> Branches, IReadOnlySet<int> HeadOffice, IReadOnlySet<int> NotOffered, bool ClientsApart)
{
    /// <summary>Not a single branch — the mail is of no branches at all, or the person served in none.</summary>
    public static readonly MailReach None = new([], new HashSet<int>(), new HashSet<int>(), false);

    /// <summary>Whether there is at least one branch or one head office.</summary>
    public bool HasBranches => Branches.Count > 0 || HeadOffice.Count > 0;
}
