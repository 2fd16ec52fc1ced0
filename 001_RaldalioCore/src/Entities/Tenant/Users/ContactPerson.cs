using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// Contact Person - someone allowed to act on behalf of a Client (POA, Welfare Guardian,
/// AT holder, OPG party, family member acting informally, etc.). Always tied to one
/// ServiceClient via ServiceClientId.
/// </summary>
public class ContactPerson : User
{
    public string Relationship { get; set; } = string.Empty;

    public ContactPerson()
    {
        UserType = UserType.ContactPerson;
    }

    // Relationship to ServiceClient
    public int ServiceClientId { get; set; }

    public virtual ServiceClient? ServiceClient { get; set; }

    // Authority
    public bool CanActOnBehalf { get; set; }
    public string? AuthorizationDocument { get; set; }
    public PermissionLevel PermissionLevel { get; set; }
    public DateTime EffectiveFrom { get; set; }
    /// <summary>
    /// Null means the authority has no end date.
    /// </summary>
    public DateTime? EffectiveTo { get; set; }
}
