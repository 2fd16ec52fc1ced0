namespace Raldalio.Core;

/// <summary>A milestone that carries the date it was completed, as the journal review counts it.</summary>
public interface IDoneMilestone
{
    /// <summary>When the milestone was completed; null while it is still to do.</summary>
    DateTime? Completed { get; }
}
