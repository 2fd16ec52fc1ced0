/*
 * Links a meeting item to one record in a register, identified by the register and the record id.
 */
using Raldalio.Core.Governance;

namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovItemLink
{
    public int Id { get; set; }
    public int ItemId { get; set; }
    public GovRegister Register { get; set; }
    public int RecordId { get; set; }
}
