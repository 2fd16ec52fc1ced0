/*
 * Carries one caseload feed result: the start of its time window, its scope, an optional client
 * id, the reader's id, four read or review flags and the feed items. HasCaseload starts as true.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Plan;

public class CaseloadFeedDto
{
    public bool HasCaseload { get; set; } = true;

    public DateTime Since { get; set; }

    public CaseloadFeedScope Scope { get; set; }

    public int? ClientId { get; set; }

    public bool ReadsJournals { get; set; }

    public bool ReadsNotes { get; set; }

    public bool ReadsCheckIns { get; set; }

    public bool ReviewsJournals { get; set; }

    public int ReaderId { get; set; }

    public List<CaseloadFeedItemDto> Items { get; set; } = new();
}
