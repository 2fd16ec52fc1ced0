/*
 * Data holders used by team workflows. ComposeMember describes one member with a settable picked
 * flag, ComposeSource describes a source team whose settable Outcome (Archive by default) produces
 * its display word and note, and SummaryLine pairs a key with a value.
 */
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// A member as a workflow sees them.
/// </summary>
public sealed class ComposeMember
{
    public required int UserId { get; init; }
    public required string Name { get; init; }
    public required string Abbr { get; init; }
    public required string Role { get; init; }
    public bool IsClient { get; init; }
    public bool IsTerminated { get; init; }
    public bool PrimaryHere { get; init; }
    /// <summary>
    /// This is the only settable property, so a workflow can toggle a member's selection in place.
    /// </summary>
    public bool IsPicked { get; set; }
}

public sealed class ComposeSource
{
    public required int Id { get; init; }
    public required string Name { get; init; }
    public required int MemberCount { get; init; }
    public required int PrimaryHereCount { get; init; }
    public SourceOutcome Outcome { get; set; } = SourceOutcome.Archive;

    /// <summary>
    /// Any outcome other than the two Keep values falls through to the Archive wording.
    /// </summary>
    public string OutcomeWord => Outcome switch
    {
        SourceOutcome.KeepAsIs => "Keep as it is",
        SourceOutcome.KeepAsEmpty => "Keep, empty",
        _ => "Archive"
    };

    /// <summary>
    /// Under Archive, a count of 0 gives the history note. A count of 1 gives "1 person has…", and
    /// a count of 3 gives "3 people have…".
    /// </summary>
    public string OutcomeNote => Outcome switch
    {
        SourceOutcome.KeepAsIs => "Untouched. Everyone belongs to both teams.",
        SourceOutcome.KeepAsEmpty => "Stays active with nobody in it.",
        _ => PrimaryHereCount == 0
            ? "Keeps its history and can be restored."
            : $"{(PrimaryHereCount == 1 ? "1 person has" : $"{PrimaryHereCount} people have")} it as their primary team; the merged team becomes theirs first."
    };
}

public sealed record SummaryLine(string Key, string Value);
