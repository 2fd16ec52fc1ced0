using Raldalio.Application.DTOs.Plan;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>One journal entry under review.</summary>
public sealed class JournalThreadItem(JournalReviewDetailDto entry) : EditItem
{
    /// <summary>The entry this shows.</summary>
    public JournalReviewDetailDto Entry { get; } = entry;
}
