namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// The person's own words, what matters to them, their reflection and
/// their satisfaction with support and with the plan.
/// </summary>
public sealed record CopyPlanVoice
{
    /// <summary>
    /// Every field is nullable; a null means the person gave no answer, not an empty one.
    /// </summary>
    public string? OwnWords { get; init; }
    public string? WhatMatters { get; init; }
    public string? Reflection { get; init; }
    public string? SatisfactionWithSupport { get; init; }
    public string? SatisfactionWithPlan { get; init; }
}
