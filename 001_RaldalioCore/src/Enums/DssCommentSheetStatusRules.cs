namespace Raldalio.Core.Enums;

/// <summary>
/// Maps a sheet <see cref="DssCommentSheetStatus"/> to its intent. A "submitted" sheet — awaiting
/// external sign-off, or successfully launched — accepts a manually-attached document and is frozen
/// against further edits. The storage enum stays declarative and a domain extension carries the
/// restriction.
/// </summary>
public static class DssCommentSheetStatusRules
{
    /// <summary>True for <see cref="DssCommentSheetStatus.Submitted"/> and
    /// <see cref="DssCommentSheetStatus.Resubmitted"/> — both mean the sheet has left for sign-off.</summary>
    public static bool IsSubmitted(this DssCommentSheetStatus status)
        => status is DssCommentSheetStatus.Submitted or DssCommentSheetStatus.Resubmitted;

    /// <summary>Nullable convenience for callers holding an unvalidated enum value.</summary>
    public static bool IsSubmitted(this DssCommentSheetStatus? status)
        => status.HasValue && status.Value.IsSubmitted();
}
