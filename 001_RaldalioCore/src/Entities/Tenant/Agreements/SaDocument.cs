/*
 * Data for one version of an agreement document that belongs to a user and a service line. It
 * holds the status and agreement type, the template, template version and structure template it
 * came from, its key dates, the agreed hours and the client address. It also links to the earlier
 * document, its sections and its signees. Version starts at 1.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Agreements;

public class SaDocument
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int AuthorId { get; set; }
    public int ServiceLineId { get; set; }
    public int Version { get; set; } = 1;
    public SaDocumentStatus Status { get; set; }
    public SaAgreementType AgreementType { get; set; }
    public int? TemplateId { get; set; }
    public int? TemplateVersionId { get; set; }
    public int? StructureTemplateId { get; set; }
    public DateTime DateCreated { get; set; }
    public DateTime? DatePublished { get; set; }
    public DateTime? DateSigned { get; set; }
    /// <summary>
    /// Rendered HTML kept on the row, left null until something sets it.
    /// </summary>
    public string? FinalizedHtml { get; set; }
    public DateTime? ReviewDueDate { get; set; }
    public double SupportHours { get; set; }
    public double CoordinationHours { get; set; }
    public SaHoursStatus HoursStatus { get; set; }
    public SaAddressStatus AddressStatus { get; set; }
    public string? ClientAddress { get; set; }
    /// <summary>
    /// Id of an earlier document row that this one follows, or null when there is none.
    /// </summary>
    public int? PreviousVersionId { get; set; }
    public int? LegacyId { get; set; }
    public DateTime? DateSubmitted { get; set; }
    public int? SubmittedByUserId { get; set; }

    public int? PlanAssessmentId { get; set; }

    public string? PickedObjectiveIds { get; set; }

    public DateTime? ReplacedDraftOn { get; set; }

    // Navigation properties
    public virtual SaTemplate? Template { get; set; }
    public virtual SaTemplateVersion? TemplateVersion { get; set; }
    public virtual ICollection<SaSection> Sections { get; set; } = new List<SaSection>();
    public virtual ICollection<SaSignee> Signees { get; set; } = new List<SaSignee>();
}
