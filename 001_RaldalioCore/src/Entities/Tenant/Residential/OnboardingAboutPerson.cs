using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

// About the person — what is important to them, their strengths, likes
// and dislikes, and how they communicate.
public class OnboardingAboutPerson
{
    /// <summary>
    /// The record's id is also this row's key, so one record has at most one About section.
    /// </summary>
    public int OnboardingRecordId { get; set; }
    public virtual OnboardingRecord? Record { get; set; }

    // Where each answer came from, when, and whether it is confirmed.
    public string? WhatIsImportant { get; set; }
    public string? WhatIsImportantSource { get; set; }
    public DateTime? WhatIsImportantSourceDate { get; set; }
    public OnboardingInfoConfirmedStatus? WhatIsImportantStatus { get; set; }

    /// <summary>
    /// Strengths carries the same source, date and status fields as WhatIsImportant.
    /// </summary>
    public string? Strengths { get; set; }
    public string? StrengthsSource { get; set; }
    public DateTime? StrengthsSourceDate { get; set; }
    public OnboardingInfoConfirmedStatus? StrengthsStatus { get; set; }

    /// <summary>
    /// These answers carry no source, date or status.
    /// </summary>
    public string? Likes { get; set; }
    public string? Dislikes { get; set; }
    public string? CultureFaithIdentity { get; set; }
    public string? BuildingTrustRapport { get; set; }
    public string? HowCommunicates { get; set; }
    public string? HowExpressesChoice { get; set; }
}
