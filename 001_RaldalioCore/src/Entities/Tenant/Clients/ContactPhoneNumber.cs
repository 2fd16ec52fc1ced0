using System;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Clients;

/// <summary>
/// Represents a phone number associated with a contact, with type and primary designation
/// </summary>
public class ContactPhoneNumber
{
    /// <summary>
    /// Unique identifier for the phone number
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Foreign key to the Contact this phone number belongs to
    /// </summary>
    public int ContactId { get; set; }

    /// <summary>
    /// The Contact this phone number belongs to
    /// </summary>
    public virtual Contact? Contact { get; set; }

    /// <summary>
    /// The phone number
    /// </summary>
    public string Number { get; set; } = string.Empty;

    /// <summary>
    /// The type of phone number (Mobile, Work, Home, etc.)
    /// </summary>
    public PhoneNumberType Type { get; set; } = PhoneNumberType.Mobile;

    /// <summary>
    /// Whether this is the primary phone number for the contact
    /// </summary>
    public bool IsPrimary { get; set; }

    /// <summary>
    /// Optional custom label for the phone number (e.g., "After Hours", "Care Manager")
    /// </summary>
    public string? Label { get; set; }

    /// <summary>
    /// Order for display purposes (lower numbers appear first)
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Audit fields
    /// </summary>
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Same Guid audit creator as on Contact.
    /// </summary>
    public Guid CreatedBy { get; set; }

    /// <summary>
    /// Display formatted type with label if present
    /// </summary>
    public string DisplayType => !string.IsNullOrWhiteSpace(Label)
        ? $"{Type} ({Label})"
        : Type.ToString();
}
