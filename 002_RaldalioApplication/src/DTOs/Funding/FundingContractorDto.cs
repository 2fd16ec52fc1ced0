/*
 * Shapes a contractor for display and editing as plain data with no behaviour.
 * FundingContractorDto holds identity, contact, status and permission flags, and police-check and
 * provider details. It nests one FundingContractorClientDto per client pairing and an optional
 * FundingAddressDto. FundingPayeeRecordDto is a separate flat record tied back to the contractor
 * only by ContractorId.
 */
namespace Raldalio.Application.DTOs.Funding;

public class FundingContractorDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsOrganisation { get; set; }
    public string? CompanyName { get; set; }
    public string? ContactFirstName { get; set; }
    public string? ContactLastName { get; set; }
    public string? RoleName { get; set; }
    public string? Mobile { get; set; }
    public string? Email { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public string? IrdNumber { get; set; }
    public string? ImmigrationStatusDisplay { get; set; }
    public bool IsInactive { get; set; }
    public bool CanEditIdentity { get; set; }
    public bool CanEditContact { get; set; }
    /// <summary>
    /// Reads "Contractor" unless a caller assigns another label.
    /// </summary>
    public string UserTypeDisplay { get; set; } = "Contractor";

    /// <summary>
    /// Starts as an empty list, so a contractor with no client pairings can be enumerated without a
    /// null check.
    /// </summary>
    public List<FundingContractorClientDto> Clients { get; set; } = new();
    public FundingAddressDto? Address { get; set; }
    public bool HasPoliceCheckField { get; set; }
    public string? PoliceCheckStatusDisplay { get; set; }
    public string? PoliceCheckReference { get; set; }
    /// <summary>
    /// Nullable, so a value that was never set stays distinct from an explicit false.
    /// </summary>
    public bool? PermittedAsContractor { get; set; }
    public bool IsProvider { get; set; }
    public ProviderRecordDto? Provider { get; set; }
    /// <summary>
    /// Defaults to an empty array rather than null when no teams are assigned.
    /// </summary>
    public int[] TeamIds { get; set; } = Array.Empty<int>();
}

public class FundingAddressDto
{
    public string? Street { get; set; }
    public string? Line1 { get; set; }
    public string? Line2 { get; set; }
    public string? Suburb { get; set; }
    public string? City { get; set; }
    public string? Province { get; set; }
    public string? Postcode { get; set; }
}

/// <summary>
/// The per-client rows a contractor carries -- a payee keeps one per
/// client pairing with its own payment route.
/// </summary>
public class FundingContractorClientDto
{
    public int ServiceClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public int PaymentInformationId { get; set; }
    public string PurposeDisplay { get; set; } = string.Empty;
    public bool PayDirect { get; set; }
    public bool IsArchived { get; set; }
}

/// <summary>
/// A contractor's own identity for the claim-side payee record. Organisations
/// and named individuals carry different fields.
/// </summary>
public class FundingPayeeRecordDto
{
    public int ContractorId { get; set; }
    public bool IsCompany { get; set; }
    public string? CompanyName { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }

    /// <summary>
    /// Display name of the payee.
    /// </summary>
    public string OwnName { get; set; } = string.Empty;

    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? IrdNumber { get; set; }
    public string? PoliceCheck { get; set; }
    public bool? PermittedAsContractor { get; set; }
}
