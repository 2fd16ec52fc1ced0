using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Enums;
using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Core.Entities.Tenant.Clients;

/// <summary>
/// Represents a contact person for a client, with role designations and functional access control
/// </summary>
public class Contact
{
    /// <summary>
    /// Unique identifier for the contact
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Foreign key to the User (client) this contact belongs to
    /// </summary>
    public int UserId { get; set; }

    /// <summary>
    /// The User (client) this contact belongs to
    /// </summary>
    public virtual User? User { get; set; }

    /// <summary>
    /// Whether this contact is a professional or an informal contact person
    /// </summary>
    public ClientContactType ContactType { get; set; }

    /// <summary>
    /// A pointer to the client themselves — name, phones and email are pulled from
    /// the client record (Users) on view rather than kept. True for exactly one
    /// contact per client, created with the client; the editor hides its phone and
    /// email fields and the relationship control.
    /// </summary>
    public bool IsSelf { get; set; }

    /// <summary>
    /// Display name. Nullable for legacy rows kept from before contacts referenced
    /// the shared professional person (<see cref="ContactPersonId"/>); new contacts
    /// always carry a name, now editable per client separately from the person.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Email — an informal contact's own single email. Pre-filled from the linked
    /// person when one is chosen, then editable per client (changing it does not
    /// update the person). A professional contact's email lives on the person
    /// (<see cref="ContactPerson.Email"/>) and its notification sends go there.
    /// </summary>
    public string? Email { get; set; }

    /// <summary>
    /// The primary, designated carer/contact with management of the person — the one
    /// medium the person communicates through: who the care plans are drafted by, who
    /// the outbound care flows (a message, appointments, reminders) go to, and who
    /// answers. One only, per family (unlike the emergency contact, which can be a
    /// whole family). The default for working with the person — the chat panel opens
    /// on them. Mutually exclusive with emergency contact: one point of contact is
    /// either the management or the crisis line, never both.
    /// </summary>
    public bool IsPrimaryContact { get; set; }

    /// <summary>
    /// Emergency contact — may reach the service's out-of-hours emergency line.
    /// Several may be marked. Mutually exclusive with primary contact.
    /// </summary>
    public bool IsEmergencyContact { get; set; }

    /// <summary>
    /// The contact relationship to the client
    /// </summary>
    public RelationshipType Relationship { get; set; }

    /// <summary>
    /// Custom description if Relationship is Other
    /// </summary>
    public string? RelationshipOther { get; set; }

    /// <summary>
    /// Whether this contact has authority to make decisions on behalf of the client
    /// </summary>
    public bool HasDecisionMakingAuthority { get; set; }

    /// <summary>
    /// Whether this contact can view medical information
    /// </summary>
    public bool CanAccessMedicalInfo { get; set; } = false;

    /// <summary>
    /// Any additional notes about this contact
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>
    /// The shared contact person this contact is — a link to the person record, or
    /// null for an informal contact (recorded without a linked person). This is what
    /// makes the relationship mutual: the same row appears on this client and on
    /// every other person the same relation links.
    /// </summary>
    public int? ContactPersonId { get; set; }

    /// <summary>
    /// The shared contact person record this contact is
    /// </summary>
    public virtual ContactPerson? ContactPerson { get; set; }

    /// <summary>
    /// Contact priority order (1 = first contact, 2 = second contact, etc.)
    /// </summary>
    public int Priority { get; set; } = 1;

    /// <summary>
    /// Status flags for the contact
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// When this relationship began. Defaults to when the contact record
    /// was created, but staff can backdate it to when the relationship
    /// actually started. Users.CreatedAt stays immutable as a system
    /// fact alongside this display-and-editable date.
    /// </summary>
    public DateTime? EffectiveFrom { get; set; }

    /// <summary>
    /// When this relationship ended. Null means currently active.
    /// </summary>
    public DateTime? EffectiveTo { get; set; }

    /// <summary>
    /// Audit fields
    /// </summary>
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Audit creator as a Guid, unlike the int user ids used elsewhere.
    /// </summary>
    public Guid CreatedBy { get; set; }

    /// <summary>
    /// Full name for display. Reads the contact's own <see cref="Name"/>; falls
    /// back to empty for legacy rows that predate per-client contact names. The
    /// linked person's own GlobalName is on ContactPerson.GlobalName, used when the
    /// UI needs the untouched professional record.
    /// </summary>
    public string DisplayName => Name ?? string.Empty;

    /// <summary>
    /// Primary contact number — the one flagged IsPrimary, else the lowest display
    /// order. Pulled from the contact's own phone list (informal only now).
    /// </summary>
    public string? PrimaryPhone => PhoneNumbers
        .OrderByDescending(p => p.IsPrimary)
        .ThenBy(p => p.DisplayOrder)
        .FirstOrDefault()?.Number;

    /// <summary>
    /// Display phone. Reads the contact's own phone list.
    /// </summary>
    public string DisplayPhone => PrimaryPhone ?? string.Empty;

    /// <summary>
    /// Phone numbers for this contact — informal contacts only now; a professional
    /// contact's phones live on the person (ContactPerson.PhoneNumbers). The editor
    /// hides this section on an IsSelf pointer.
    /// </summary>
    public virtual ICollection<ContactPhoneNumber> PhoneNumbers { get; set; } = new List<ContactPhoneNumber>();

}
