namespace Raldalio.Core.Entities.Master;

/// <summary>
/// Records a hint the user has manually dismissed via the X button on the hint bar.
/// One row per user per hint — re-showing a hint requires deleting the row.
/// Distinct from CompletedGuide: hints are small, optional, in-app suggestions;
/// guides are longer step-sequenced or button-gated walkthroughs.
/// </summary>
public class DismissedHint
{
    /// <summary>
    /// Remove the row to show the hint again.
    /// </summary>
    public int Id { get; set; }
    public Guid UserAccountId { get; set; }
    public string HintId { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to the UTC time the object is built.
    /// </summary>
    public DateTime DismissedAt { get; set; } = DateTime.UtcNow;

    // Navigation properties
    public virtual UserAccount UserAccount { get; set; } = null!;
}
