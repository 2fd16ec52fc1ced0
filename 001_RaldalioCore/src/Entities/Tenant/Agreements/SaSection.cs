/*
 * One ordered section of an agreement document, placed by SortOrder. It holds a type, title,
 * sub-heading and content, optional ids of the clause, life domain or goal it was built from,
 * print layout flags, an optional image and print-field keys.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Agreements;

public class SaSection
{
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public SaSectionType SectionType { get; set; }
    public int SortOrder { get; set; }
    public string? Title { get; set; }
    public string? SubHeading { get; set; }
    public string? Content { get; set; }
    public int? SourceClauseId { get; set; }
    public int? SourceLifeDomainId { get; set; }
    public string? SourceDomainContentType { get; set; }
    public int? SourceGoalId { get; set; }
    public bool PageBreakBefore { get; set; }
    public bool CenterContent { get; set; }
    public bool IsImage { get; set; }
    public int? ImageId { get; set; }
    public string? PrintFields { get; set; }

    // Navigation properties
    public virtual SaDocument Document { get; set; } = null!;
}
