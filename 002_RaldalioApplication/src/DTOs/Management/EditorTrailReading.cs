using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Where a flow's effort goes, field by field - the records editor's equivalent
/// of the study's fields read.  A field's solid part is the time spent with that
/// field as the one taking input even for a moment - its place in the wrap-up.
/// A field that was only ever visited in passing, used to find one further on,
/// has no solid part, so it floats to the top of the list - these are the
/// fields that stand between the operator and the field they came for; how deep
/// the other fields sit falls away with them.
/// </summary>
/// <param name="Key">The field - a column name, or for a reference part the part and its column, as 'Prices._Price'.</param>
/// <param name="Place">The median fraction of the way through a sitting at which the field was taken in - 0 at the first field, 1 at the last.</param>
public sealed record EditorFieldRow(
    string Key,
    double Place,
    int Seen,
    int Visits,
    int ReturnVisits,
    int SavedSeen,
    int LeftBlank,
    int AverageMs,
    IReadOnlyList<EditorJumpRow> JumpedBackTo);

/// <summary>How often one field was left for another earlier in the form.</summary>
public sealed record EditorJumpRow(string From, string To, int Jumps);

/// <summary>
/// One flow's wrap-up.  The figures that mean the same in both studies match
/// their counterparts - the batching afterwards falls away, nothing about an
/// editor session being batched.  What replaces it is the shape of the sitting
/// itself: where it went, which fields kept the operator occupied longest, and
/// which fields he jumped back to.
/// </summary>
public sealed record EditorFlowRow(
    string Flow,
    int Sittings,
    int Saved,
    int Abandoned,
    int OpenedOnly,
    double SavedPercent,
    int MedianBand,
    long TimeMs,
    int StraightDown,
    double StraightDownPercent,
    int BackJumps,
    double BackJumpsPerSitting,
    int ScrollReversals,
    double ScrollReversalsPerSitting,
    IReadOnlyList<EditorFieldRow> Fields,
    IReadOnlyList<EditorJumpRow> Jumps);

/// <summary>
/// What the journal says about the records editor's testing - the half of the
/// industry-change question before the change: a field that needs saying twice,
/// asked where none is wanted, is found before the change is made.
/// </summary>
public sealed record EditorTrailReading(
    int Days,
    bool Ready,
    IReadOnlyList<EditorFlowRow> Flows,
    int Batches,
    DateTime? NewestUtc)
{
    /// <summary>
    /// Builds the reading for when the journal has nothing usable yet. Ready is false, Flows is an
    /// empty list rather than null, so callers can loop over it without a check, Batches is zero
    /// and NewestUtc is null. Only the requested day count is kept, so the report can still name
    /// the window it looked at. Check Ready first: an empty reading here means "not ready", not "no
    /// activity in the window".
    /// </summary>
    public static EditorTrailReading NotReady(int days) => new(
        days, false, Array.Empty<EditorFlowRow>(), 0, null);
}
