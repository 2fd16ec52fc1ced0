/*
 * Gathers a service client's details for display: identifiers, disabilities with their notes, the
 * lead support worker, health entries, allergies, alerts and one emergency contact. Every
 * collection starts empty rather than null, so readers can iterate it without a null check.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Users;

public class ServiceClientDetailsDto
{
    public string? ClientNumber { get; set; }
    public string? NHINumber { get; set; }
    public string? ExternalReference { get; set; }
    public string? SWNNumber { get; set; }
    public List<int> DisabilityIds { get; set; } = new();
    /// <summary>
    /// Names travel in a list of their own beside DisabilityIds; this type does not pair the two
    /// lists by position.
    /// </summary>
    public List<string> Disabilities { get; set; } = new();
    /// <summary>The note written against a disability the client holds, by disability id.</summary>
    public Dictionary<int, string> DisabilityComments { get; set; } = new();
    public int? LeadSupportWorkerId { get; set; }
    public string? LeadSupportWorkerName { get; set; }
    public int? PrimaryDisabilityId { get; set; }
    public string? PrimaryDisabilityName { get; set; }
    /// <summary>
    /// Nullable, so an unanswered value stays distinct from false.
    /// </summary>
    public bool? MentalHealthVisible { get; set; }
    public bool AllergiesNoneKnown { get; set; }
    public bool? HasTotalMobilityCard { get; set; }
    public bool HasEpa { get; set; }
    public string? EpaHolderName { get; set; }
    // Alert layer. HasAlert drives the compact header pill; the detail sits
    // here for the modal without changing that weight.
    public bool HasAlert { get; set; }
    public AlertType AlertType { get; set; }
    public string? AlertNote { get; set; }

    public List<HealthEntryDto> Conditions { get; set; } = new();
    public List<HealthEntryDto> MentalHealthEntries { get; set; } = new();
    public List<ClientAllergyDto> Allergies { get; set; } = new();
    public List<UserAlertDto> Alerts { get; set; } = new();
    /// <summary>
    /// Counts only; the contacts and meeting places themselves are not carried here.
    /// </summary>
    public int ContactCount { get; set; }
    public int MeetingPlaceCount { get; set; }
    /// <summary>
    /// The emergency contact is held as three separate fields, so only one can be carried.
    /// </summary>
    public string? EmergencyContactName { get; set; }
    public string? EmergencyContactPhone { get; set; }
    public string? EmergencyContactRelationship { get; set; }
}
