/*
 * One history entry: when it happened, what event it was, which register and record it concerns,
 * an optional reference and detail, who did it, and a BoardOnly flag.
 */
using Raldalio.Core.Governance;

namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovHistory
{
    public long Id { get; set; }
    public DateTime At { get; set; }
    public string Event { get; set; } = "";
    public GovRegister Register { get; set; }
    public int RecordId { get; set; }
    public string Record { get; set; } = "";
    public string? Ref { get; set; }
    public string? Detail { get; set; }
    public int ById { get; set; }
    public bool BoardOnly { get; set; }
}
