using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Forms;

/// <summary>
/// Public self-service registration submission awaiting manager review.
/// Mirrors the fields the registration wizard collects so a manager can approve it (provisioning a real
/// tenant user and completing their profile) or reject it. Credentials are NOT stored here - the tenant
/// user is created on approval.
/// </summary>
public class RegistrationSubmission
{
    /// <summary>
    /// Tenant and account ids are both held; the tenant user is made only on approval.
    /// </summary>
    public int Id { get; set; }
    public int TenantUserId { get; set; }
    public Guid UserAccountId { get; set; }
    public DateTime SubmittedAt { get; set; }

    /// <summary>
    /// Required names; null! means they must be set before saving.
    /// </summary>
    public string FirstName { get; set; } = null!;
    public string LastName { get; set; } = null!;
    public string? PreferredName { get; set; }
    public string? Phone { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public Gender? Gender { get; set; }
    public PreferredCommunicationType? PreferredCommunication { get; set; }

    public string? AddressStreetNumber { get; set; }
    public string? AddressStreetName { get; set; }
    public string? AddressLine2 { get; set; }
    public string? AddressSuburb { get; set; }
    public string? AddressCity { get; set; }
    public string? AddressPostCode { get; set; }

    /// <summary>
    /// Language ids kept as a JSON array in one column.
    /// </summary>
    public string? LanguageIdsJson { get; set; }
    /// <summary>
    /// NhiNumber is for a client; BusinessName and IrdNumber are for a provider.
    /// </summary>
    public string? NhiNumber { get; set; }   // Client
    public string? BusinessName { get; set; } // Provider
    public string? IrdNumber { get; set; }    // Provider

    /// <summary>
    /// JSON object of the extra values the registration wizard collects, keyed by the field's Key():
    /// RegistrationField.NhiStatus of a Client -> RegistrationNhiStatus name;
    /// RegistrationField.GstNumber / KeyPrefix + ClientKeys.LivingSituation + OptionId of a Client ->
    /// the bool; KeyPrefix + ClientKeys.SubsidiesAndEntitlements + OptionId -> the bool, or the free
    /// text of an "other" row; KeyPrefix + "another" + Guid -> another subsidy's description. Applied
    /// only on approval.
    /// </summary>
    public string? AdditionalDataJson { get; set; }
}
