namespace Raldalio.Core.Entities.Master;

/// <summary>
/// Tracks user progress through an onboarding guide.
/// One record per user per guide.
/// </summary>
public class CompletedGuide
{
    /// <summary>
    /// One row per account per guide, keyed by GuideId.
    /// </summary>
    public int Id { get; set; }
    public Guid UserAccountId { get; set; }
    public string GuideId { get; set; } = string.Empty;
    /// <summary>
    /// Steps count from 1, so a fresh row sits on the first step. A guide of 5 steps ends with
    /// CurrentStep 5.
    /// </summary>
    public int CurrentStep { get; set; } = 1;
    public int TotalSteps { get; set; }
    public bool IsCompleted { get; set; }
    /// <summary>
    /// Both times default to UTC creation time; LastUpdatedAt must be set on each step change.
    /// </summary>
    public DateTime StartedAt { get; set; } = DateTime.UtcNow;
    public DateTime LastUpdatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? CompletedAt { get; set; }

    // Navigation properties
    public virtual UserAccount UserAccount { get; set; } = null!;
}
