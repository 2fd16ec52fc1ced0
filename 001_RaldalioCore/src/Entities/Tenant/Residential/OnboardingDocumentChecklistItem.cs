using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

// One document type on the onboarding checklist — whether it is ticked
// and whether it has been received.
public class OnboardingDocumentChecklistItem
{
    /// <summary>
    /// Key of the checklist item.
    /// </summary>
    public int Id { get; set; }

    public int OnboardingRecordId { get; set; }
    public virtual OnboardingRecord? Record { get; set; }

    public OnboardingDocumentType DocumentType { get; set; }

    /// <summary>
    /// Ticked and received are tracked separately; a ticked document can still be outstanding.
    /// </summary>
    public bool IsChecked { get; set; }

    /// <summary>
    /// A new item starts as outstanding.
    /// </summary>
    public OnboardingDocumentReceiptStatus Status { get; set; }
        = OnboardingDocumentReceiptStatus.Outstanding;
}
