/*
 * One numbered item of a meeting, with its topic, its discussion and an optional decision numbered
 * by year and number.
 */
namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovItem
{
    public int Id { get; set; }
    public int MeetingId { get; set; }
    public int Number { get; set; }
    public string Topic { get; set; } = "";
    public string? Discussion { get; set; }
    public string? DecisionText { get; set; }
    public int? DecisionYear { get; set; }
    public int? DecisionNumber { get; set; }
}
