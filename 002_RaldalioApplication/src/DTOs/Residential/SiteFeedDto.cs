/*
 * Gathers a site's pending notes, hazards and incidents into one feed, each as a short per-item
 * shape, with a flag for whether acknowledgement is required. A separate request acknowledges a
 * single item by site, item type and id.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class SiteFeedDto
{
    public List<FeedNoteDto> Notes { get; set; } = [];
    public List<FeedHazardDto> Hazards { get; set; } = [];
    public List<FeedIncidentDto> Incidents { get; set; } = [];
    public bool MustAcknowledge { get; set; }
    /// <summary>
    /// Computed on every read from the three lists. For example, 2 notes, 1 hazard and 0 incidents
    /// give 3. Because the lists start empty, a new feed gives 0.
    /// </summary>
    public int PendingCount => Notes.Count + Hazards.Count + Incidents.Count;
}

public class FeedNoteDto
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Preview { get; set; } = string.Empty;
    public SiteNoteCategory Category { get; set; }
    public string? AuthorName { get; set; }
    public DateTime When { get; set; }
}

public class FeedHazardDto
{
    public int Id { get; set; }
    public string Description { get; set; } = string.Empty;
    public string AreaLocation { get; set; } = string.Empty;
    public RiskLevel Rating { get; set; }
    public HazardStatus Status { get; set; }
    public DateTime DateIdentified { get; set; }
}

public class FeedIncidentDto
{
    public int Id { get; set; }
    public TypeOfIncident Type { get; set; }
    public bool Serious { get; set; }
    public string? ClientName { get; set; }
    public DateTime IncidentDate { get; set; }
}

/// <summary>
/// ItemId alone does not say which of the three lists it belongs to, so ItemType selects the kind
/// of item.
/// </summary>
public class AcknowledgeFeedItemRequest
{
    public int SiteId { get; set; }
    public FeedItemType ItemType { get; set; }
    public int ItemId { get; set; }
}
