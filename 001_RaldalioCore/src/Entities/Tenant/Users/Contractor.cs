using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// A person paid by invoice rather than payroll (operator definition: 16 April).
/// A natural person in their own access record, like every other person the
/// backend holds. Who the invoice is paid to - the account - is a provider
/// record, and that is what names a trading business, with which
/// person inside it having an access record of their own.
/// </summary>
public class Contractor : User
{
    public Contractor()
    {
        UserType = UserType.Contractor;
    }

    /// <summary>
    /// Whether the org records this as its own contractor - someone it pays
    /// even though they live somewhere else. A flag rather
    /// than a third record kind, decided 19 May after seeing four types was one
    /// too many to hold at once. False (not designated) is
    /// the default for every existing person. Invalid once the person leaves
    /// Employee or Contractor - validation carries that rule, not a constraint.
    /// </summary>
    public bool IsOrganizationContractor { get; set; }
}
