/*
 * Assigns a person as an owner of a record in a register, ordered by SortOrder.
 */
using Raldalio.Core.Governance;

namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovOwner
{
    public int Id { get; set; }
    public GovRegister Register { get; set; }
    public int RecordId { get; set; }
    public int PersonId { get; set; }
    public int SortOrder { get; set; }
}
