using System.Collections.Generic;
using System.Text.Json.Serialization;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Raldalio.Core.Enums;
using Raldalio.Core.Entities.Tenant.Clients;
using Raldalio.Core.Entities.Tenant.Health;
using Raldalio.Core.Entities.Tenant.Lookups;
using Raldalio.Core.Entities.Tenant.Services;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// Represents an intellectual disability service client — the individual receiving
/// support services. Tracks support-service specific attributes like client ID,
/// payment information, alerts, and disabilities.
/// </summary>
public class ServiceClient : User
{
    public ServiceClient()
    {
        // Set here, so every new client row already carries the right UserType discriminator.
        UserType = UserType.ServiceClient;
    }

    [MaxLength(20)]
    public string? ClientNumber { get; set; }

    [MaxLength(7)]
    public string? NHINumber { get; set; }

    /// <summary>
    /// Stored separately from NHINumber and allowed up to 200 characters, so it can hold a longer
    /// form of the number for lookups.
    /// </summary>
    [MaxLength(200)]
    public string? NHINumberIndex { get; set; }

    /// <summary>
    /// The id this client is known by outside this system. Not
    /// ClientNumber, which is assigned here.
    /// </summary>
    [MaxLength(50)]
    public string? ExternalReference { get; set; }

    [MaxLength(8)]
    public string? SWNNumber { get; set; }

    /// <summary>
    /// A copy of this person's SWN with letters upcasted,
    /// nonalphanumericals removed etc. to allow for indexing & searching.
    /// </summary>
    [MaxLength(32)]
    public string? SWNNumberIndex { get; set; }

    /// <summary>
    /// The Staff who leads support for this client so roster/visit screens
    /// can default to them.
    /// </summary>
    public int? LeadSupportWorkerId { get; set; }
    public virtual Staff? LeadSupportWorker { get; set; }

    /// <summary>
    /// Primary disability; <see cref="ServiceClientDisabilities"/> holds any
    /// further ones.
    /// </summary>
    public int? PrimaryDisabilityId { get; set; }
    public virtual Disability? PrimaryDisability { get; set; }

    public virtual ICollection<UserAlert> Alerts { get; set; } = new List<UserAlert>();
    public virtual ICollection<ContactPerson> ContactPersons { get; set; } = new List<ContactPerson>();
    public virtual ICollection<PaymentInformation> PaymentInformations { get; set; } = new List<PaymentInformation>();
    public virtual ICollection<ServiceClientDisability> ServiceClientDisabilities { get; set; } = new List<ServiceClientDisability>();
    public virtual ICollection<UserHealthEntry> HealthEntries { get; set; } = new List<UserHealthEntry>();

    /// <summary>
    /// Service lines (programmes/contracts) this client receives support through —
    /// the entitlement side that drives shift-note criteria.
    /// </summary>
    public virtual ICollection<ServiceLine> ServiceLines { get; set; } = new List<ServiceLine>();

    /// <summary>
    /// Whether "no allergies" has been recorded for this client (a deliberate
    /// answer, not just an empty list).
    /// </summary>
    public bool AllergiesNoneKnown { get; set; }

    [NotMapped]
    public bool HasAlert => Alerts.Any(a => a.ShouldDisplay);

    [NotMapped]
    public AlertType PrimaryAlertType => Alerts
        .Where(a => a.ShouldDisplay)
        .OrderBy(a => a.DisplayOrder)
        .Select(a => a.AlertType)
        .FirstOrDefault();

    // DEPRECATED: These fields are retained for backward compatibility during migration.
    // Use Alerts collection instead. These will be removed after data migration.
    [Obsolete("Use Alerts collection instead. This field will be removed after migration.")]
    public AlertType AlertType { get; set; }

    /// <summary>
    /// Neither HasAlert nor PrimaryAlertType reads this field or AlertType, so an alert set only
    /// here will not show.
    /// </summary>
    [Obsolete("Use Alerts collection instead. This field will be removed after migration.")]
    public string? AlertNote { get; set; }
}
