using System;

namespace Raldalio.Core.Entities.Tenant.Visitors;

/// <summary>
/// One visit: signed in, and (once) signed out. A person's name and company
/// are the fair-work records the sign-in sheet keeps; both are
/// kept as typed on the day, so a later rename of the person does not rewrite
/// the visit. Office-scoped at the model edge (Core/Common/OfficeEdge.cs), not
/// on the entity.
/// </summary>
public class VisitorLogEntry
{
    /// <summary>
    /// The visit's own Id; repeat visits by the same person get separate rows.
    /// </summary>
    public int Id { get; set; }

    public string FullName { get; set; } = string.Empty;

    /// <summary>Null for someone seen without one, though that is the rare case.</summary>
    public string? Company { get; set; }

    /// <summary>
    /// The person they are here to see, if identified. Free text registers:
    /// most people here are visitors, not staff. The id is
    /// kept alongside so reporting can separate visitors out later.
    /// </summary>
    public string HostName { get; set; } = string.Empty;
    /// <summary>
    /// Null when the host typed in could not be matched to a user; HostName is still kept.
    /// </summary>
    public int? HostUserId { get; set; }

    /// <summary>
    /// They said they need help leaving - a meeting over the fire, a fall, a
    /// medical event. Reporting only; nothing
    /// branches on it in software.
    /// </summary>
    public bool NeedsAssistance { get; set; }

    public DateTime SignedInAt { get; set; }

    /// <summary>
    /// Stamped when someone taps "I've left", or by the nightly sweep if
    /// nobody did.
    /// </summary>
    public DateTime? SignedOutAt { get; set; }
    /// <summary>
    /// Null while the visitor is still signed in, and also when the nightly sweep did the signing
    /// out.
    /// </summary>
    public Guid? SignedOutBy { get; set; }

    public Guid CreatedBy { get; set; }

    /// <summary>
    /// Nullable here; the office scope is applied at the model edge, not by a constraint on this
    /// entity.
    /// </summary>
    public int? OfficeId { get; set; }

    /// <summary>
    /// If this signature was taken against a managed visitor profile,
    /// this is that person, and release-note delivery needs no
    /// identification. Null for everyone identified free-text, and always
    /// null until the profile path ships: the column exists so the receipt
    /// needs no change when it does.
    /// </summary>
    public int? VisitorUserId { get; set; }

    /// <summary>
    /// True when a staff member entered it on the visitor's behalf at the desk;
    /// false when the visitor did it on the kiosk. Shown
    /// beside the person in the office's own view only, so nobody reads a name
    /// down the line and infers another signed in behind them - the flag never
    /// leaves the office.
    /// </summary>
    public bool SignedInByStaff { get; set; }

    /// <summary>
    /// When the office gave the host their message. Null
    /// until the host's telling is recorded; once it is, the host's own landing
    /// page shows it no further.
    /// </summary>
    public DateTime? HostToldAt { get; set; }

    /// <summary>
    /// When the host said they were on their way down. Set by the person who
    /// said it, or by reception on their behalf, and either of them undoes it.
    /// Null until then; recorded once it is set.
    /// </summary>
    public DateTime? HostComingAt { get; set; }

    /// <summary>
    /// Whether this is collected depends on the office's AskMobile setting.
    /// </summary>
    public string? Mobile { get; set; }

    /// <summary>
    /// Null until the visitor has acknowledged the safety notes.
    /// </summary>
    public DateTime? SafetyReadAt { get; set; }
}
