using System;
using System.Collections.Generic;

namespace Raldalio.Client.Import;

/// <summary>
/// What carrying an extracted funder document onto the form did.
///
/// <para>The point of every line <see cref="MissingLine"/> returns: these documents simply do not hold some things this form asks
/// for, and the form saying nothing about that reads exactly like a stale value from the last document — the blank is how N/A is meant.</para>
/// </summary>
public sealed record PrefillOutcome(
    PrefillState State,
    IReadOnlyList<string> Filled,
    IReadOnlyList<string> Missing,
    IReadOnlyList<string> Dropped,
    IReadOnlyList<string> Notes = null)
{
    /// <summary>
    /// Null Notes read as an empty list, so callers never need a null check.
    /// </summary>
    public IReadOnlyList<string> ExtraLines => Notes ?? Array.Empty<string>();

    /// <summary>How many fields this document carried at all — the denominator of "filled N of M".</summary>
    public int Carried => Filled.Count + Missing.Count;

    /// <summary>The one-line verdict.</summary>
    public string Headline => State switch
    {
        PrefillState.Read => $"Read from the file — it filled all {Carried} {Fields(Carried)} it carries.",
        PrefillState.Partial => $"Read from the file — {Filled.Count} of {Carried} {Fields(Carried)} filled.",
        PrefillState.Unreadable => "Nothing could be read from that file.",
        _ => "Drop the funder's service authorisation here to fill this form in, or fill it in by hand — the form works either way.",
    };

    /// <summary>
    /// Names what the file DID NOT hold, when there is anything to name. Null when nothing is missing.
    /// </summary>
    public string MissingLine => Missing.Count switch
    {
        0 => null,
        1 => $"Not in the file: {Missing[0]}. That one is empty, not zero — type it in.",
        _ => $"Not in the file: {string.Join(", ", Missing)}. These are empty, not zero — type them in or leave them out.",
    };

    /// <summary>What was in the file that this form does not carry — so nothing disappears silently.</summary>
    public string DroppedLine => Dropped.Count == 0
        ? null
        : $"The file also carried {string.Join(", ", Dropped)}, which this service type does not use. Not recorded, and not "
          + "brought in — if that looks wrong, the service type is what to check.";

    /// <summary>Why nothing was filled at all. Null otherwise.</summary>
    public string EvidenceLine => State == PrefillState.Unreadable
        ? "The file is kept as the evidence the figures came from. Every field below is typed in by hand."
        : null;

    /// <summary>
    /// Only exactly 1 is singular, so 0 reads "0 fields".
    /// </summary>
    private static string Fields(int n) => n == 1 ? "field" : "fields";
}
