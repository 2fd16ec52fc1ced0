using System;
using System.ComponentModel.DataAnnotations;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Core.Enums;
using Raldalio.Core.Validation;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// Create-form input for a new staff member.
/// </summary>
public class CreateUserRequest
{
    // Sections: Name (honorific)
    public Title? Title { get; set; }

    // Sections: Identity
    [Required]
    [StringLength(100)]
    public string FirstName { get; set; } = string.Empty;

    [Required]
    [StringLength(100)]
    public string LastName { get; set; } = string.Empty;

    /// <summary>
    /// OtherGender is not tied to Gender here; nothing in this class requires it when Other is
    /// chosen or clears it otherwise.
    /// </summary>
    public Gender? Gender { get; set; }

    /// <summary>Free text describing the gender when Other is chosen.</summary>
    [StringLength(100)]
    public string? OtherGender { get; set; }

    [StringLength(100)]
    public string? MiddleName { get; set; }

    [StringLength(100)]
    public string? PreferredName { get; set; }

    /// <summary>Known-as / aliases — free text.</summary>
    [StringLength(200)]
    public string? AlsoKnownAs { get; set; }

    // Sections: Contact
    [EmailAddress]
    [StringLength(255)]
    public string? Email { get; set; }

    /// <summary>Work email.</summary>
    [EmailAddress]
    [StringLength(255)]
    public string? WorkEmail { get; set; }

    /// <summary>
    /// [Phone] and [StringLength] both pass null, so phone numbers stay optional; only a supplied
    /// value is checked.
    /// </summary>
    [Phone]
    [StringLength(20)]
    public string? MobileNumber { get; set; }

    [Phone]
    [StringLength(20)]
    public string? HomePhone { get; set; }

    /// <summary>
    /// Service Region.
    /// </summary>
    public int? RegionId { get; set; }

    /// <summary>
    /// Service Subregion — district.
    /// </summary>
    public int? DistrictId { get; set; }

    // Sections: Role & assignment
    [Required]
    public int RoleId { get; set; }

    /// <summary>
    /// Primary team — required on create.
    /// </summary>
    [Required(ErrorMessage = "A primary team is required. Every user must be assigned to a team on creation.")]
    public int? PrimaryTeamId { get; set; }

    /// <summary>
    /// Free text limited to 50 characters; nothing here makes it unique.
    /// </summary>
    [StringLength(50)]
    public string? EmployeeId { get; set; }

    [StringLength(100)]
    public string? JobTitle { get; set; }

    /// <summary>
    /// There is no range attribute, so any date, past or future, passes.
    /// </summary>
    public DateTime? StartDate { get; set; }

    // Sections: Additional details

    /// <summary>
    /// NHI number. Blank is allowed; a value that isn't NHI-shaped is rejected.
    /// </summary>
    [Nhi]
    public string? NHINumber { get; set; }

    /// <summary>
    /// As with StartDate, nothing here checks that this date lies in the past.
    /// </summary>
    public DateTime? DateOfBirth { get; set; }

    // Contact
    [StringLength(100)]
    public string? EmergencyContactName { get; set; }

    /// <summary>
    /// [Phone] and [StringLength] let this stay null, even when a contact name is given.
    /// </summary>
    [Phone]
    [StringLength(20)]
    public string? EmergencyContactPhone { get; set; }

    [StringLength(50)]
    public string? EmergencyContactRelationship { get; set; }

    /// <summary>
    /// Residential address.
    /// </summary>
    public MeetingPlaceRequest? HomeAddress { get; set; }
}
