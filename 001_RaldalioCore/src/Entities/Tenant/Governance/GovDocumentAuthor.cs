/*
 * Links a person to a document as an author, ordered by SortOrder.
 */
namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovDocumentAuthor
{
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public int PersonId { get; set; }
    public int SortOrder { get; set; }
}
