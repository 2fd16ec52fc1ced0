namespace Raldalio.Core.Entities.Tenant.Residential;

// Something still outstanding before the person's entry — not to be
// confused with the document-by-document checklist.
public class OnboardingOutstandingItem
{
    /// <summary>
    /// Key of the outstanding item.
    /// </summary>
    public int Id { get; set; }

    public int OnboardingRecordId { get; set; }
    public virtual OnboardingRecord? Record { get; set; }

    public string Description { get; set; } = string.Empty;
    public string? RequestedFrom { get; set; }
    public string? Owner { get; set; }
    /// <summary>
    /// Null when no due date is set.
    /// </summary>
    public DateTime? DueDate { get; set; }
    public string? InterimInstruction { get; set; }
    /// <summary>
    /// Marks items that would hold up the person's entry if left outstanding.
    /// </summary>
    public bool WouldDelayEntry { get; set; }
}
