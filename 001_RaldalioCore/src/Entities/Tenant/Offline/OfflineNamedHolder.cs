using System;

namespace Raldalio.Core.Entities.Tenant.Offline;

/// <summary>
/// Someone named as carrying a working copy: a person who
/// is not among the recipients already having it — instruction on the spot,
/// a service's own reserve device, a tour computer. Checking this tenant
/// for the person never confirms a named holder; only the naming
/// administrator's accreditation does. <see cref="ReviewBy"/> carries an
/// absolute date with no built-in end and is fixed at naming.
/// </summary>
public class OfflineNamedHolder
{
    /// <summary>
    /// The naming's own key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The person named as holding a copy.
    /// </summary>
    public int HolderUserId { get; set; }

    /// <summary>
    /// The administrator who made the naming.
    /// </summary>
    public int NamedByUserId { get; set; }

    /// <summary>Local red line; entered as a review date, stored as the required timestamp.</summary>
    public DateTime ReviewBy { get; set; }

    /// <summary>Subject to the local red line, e.g. "Instruction on the spot recorded"; empty where none recorded.</summary>
    public string Reason { get; set; } = string.Empty;

    /// <summary>
    /// When the naming was made; ReviewBy is fixed from this point on.
    /// </summary>
    public DateTime NamedAt { get; set; }

    /// <summary>Distinct from the cleaning administrator; null until someone with accreditation approves.</summary>
    public int? ApprovedByUserId { get; set; }

    /// <summary>
    /// Set together with ApprovedByUserId.
    /// </summary>
    public DateTime? ApprovedAt { get; set; }

    /// <summary>
    /// After-the-fact book-up of a holder named at the controlled address:
    /// null on the normal name-it approval; set when
    /// approval was by filling the queue's <see cref="ReviewedByUserId"/>
    /// accounting instead. Question-inactive — no screen writes or reads it
    /// until that question is answered.
    /// </summary>
    public string ApprovedAs { get; set; }

    /// <summary>
    /// Null until the review is filled.
    /// </summary>
    public DateTime? ReviewedAt { get; set; }

    /// <summary>
    /// The book-up-answer accounting: who filled
    /// <see cref="ReviewedAt"/> and who may settle the retention. Question-
    /// inactive as written and read.
    /// </summary>
    public int? ReviewedByUserId { get; set; }

    /// <summary>
    /// Null means still named as holding. Question-inactive — no
    /// screen writes or reads it.
    /// </summary>
    public DateTime? EndedAt { get; set; }

    /// <summary>
    /// Set together with EndedAt.
    /// </summary>
    public int? EndedByUserId { get; set; }

    /// <summary>
    /// Null while the holder is still named.
    /// </summary>
    public string EndedReason { get; set; }
}
