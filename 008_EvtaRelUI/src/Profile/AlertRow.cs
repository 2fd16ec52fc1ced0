using System.Collections.Generic;

namespace EvtaRel.UI.Profile;

/// <summary>One client-note alert as the profile renders it.</summary>
public sealed record AlertRow(int Id, string KindTone, string KindLabel, string Headline, string? Detail, string? Meta, string? PlanLabel, IReadOnlyList<string> PlanSteps, string? StaffDirective)
{
    /// <summary>True when the alert carries a free-text detail body.</summary>
    public bool HasFreeDetail => Detail is { Length: > 0 };
    /// <summary>True when the alert carries plan steps.</summary>
    public bool HasPlan => PlanSteps.Count > 0;
    /// <summary>True when a title is shown above the plan steps.</summary>
    public bool HasPlanLabel => PlanLabel is { Length: > 0 };

    /// <summary>True when the alert carries a staff directive.</summary>
    public bool HasDirective => StaffDirective is { Length: > 0 };

    /// <summary>Whether there is anything to show beyond the header: detail, plan or directive.</summary>
    public bool HasDetail => HasFreeDetail || HasPlan || HasDirective;

    /// <summary>True when the meta row has text to render.</summary>
    public bool HasMeta => Meta is { Length: > 0 };

    /// <summary>"Read plan" for alerts with plan steps, otherwise "Read more".</summary>
    public string ReadLabel => HasPlan ? "Read plan" : "Read more";
}
