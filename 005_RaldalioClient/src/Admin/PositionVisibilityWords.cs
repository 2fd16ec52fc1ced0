using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Core;

namespace Raldalio.Client.Admin;

/// <summary>
/// Every word and fact about what a position's people can see in the system, said once
/// and shared by the two places that show it: the position form and the people page.
/// The form is where it is <em>set</em>. The people page is where it stays <em>visible
/// afterwards</em>.
/// </summary>
/// <remarks>
/// Pure: no component, no rendering, nothing a cascade or the network touches.
/// </remarks>
public static class PositionVisibilityWords
{
    // The three lines the form and the people page both say, so they cannot drift.
    // "A position", not "a role": this product's own language, and the same word the
    // charter rank line uses on both screens.
    public const string NotesLead = "notes set to";
    /// <summary>
    /// Used as the Lead of the approval lines, just as NotesLead is for the note lines.
    /// </summary>
    public const string StepsLead = "on steps set to";
    /// <summary>
    /// Worded for a person who does not hold the position, matching each Says in RecordStates.
    /// </summary>
    public const string RecordTip = "Which parts of a client's or a staff member's record open for the people who hold this position. A part they hold opens without asking for their own people; for anyone else it can need a reason or an approved request first.";

    /// <summary>
    /// Where the <em>form</em> says these two lines. The form's version is one sentence.
    /// The people page says them with <see cref="NotesLead"/> and <see cref="StepsLead"/>
    /// because it has a heading of its own to stand beside.
    /// </summary>
    public const string NoteTierTip = "A note is set to a tier under Who can read this as it is written. People who hold this position read notes set to its tier or a wider one, and can set a note they write to any of those.";
    /// <summary>
    /// Read with the ApprovalLines split, where a position acts on a step when Meets holds or it
    /// administers.
    /// </summary>
    public const string ApprovalTierTip = "A form step can be set to a tier under Who acts. People who hold a position at that tier, or any tier above it, can act on the step.";

    /// <summary>"2 of 16 sections held".</summary>
    public static string SectionLine(int held, int total) => $"{held} of {total} sections held";

    /// <summary>
    /// What one record part reads as. <see cref="RecordPartState.NotHeld"/> is its own
    /// state: a part the position does not hold is not held, whatever its gate says.
    /// A held part is open, needs a reason, or needs an approved request.
    /// </summary>
    public static RecordPartState StateOf(bool held, RecordAccessValue gate)
        => held
            ? gate switch
            {
                RecordAccessValue.Reason => RecordPartState.Reason,
                RecordAccessValue.Request => RecordPartState.Request,
                _ => RecordPartState.Open,
            }
            : RecordPartState.NotHeld;

    /// <summary>
    /// Order here is the order of the lines in every row. Each Says is what a person outside the
    /// position's own people meets, except Not held, which says the position cannot open the part
    /// at all.
    /// </summary>
    public static IReadOnlyList<StateWord> RecordStates { get; } =
    [
        new(RecordPartState.Open, "Open", "good", "without asking"),
        new(RecordPartState.Reason, "Reason", "warn", "for anyone else, a reason first"),
        new(RecordPartState.Request, "Request", "info", "for anyone else, an approved request"),
        new(RecordPartState.NotHeld, "Not held", "muted", "this position cannot open it"),
    ];

    /// <summary>
    /// Each centre's parts, grouped by how they read, with the reading named.
    /// </summary>
    public static IReadOnlyList<Row> RecordRows(
        IReadOnlyList<RecordSectionDto> sections, PositionRecordAccessDto position)
    {
        // Sets, because every section is tested against each list once per state; a key listed
        // twice counts once.
        HashSet<string> held = position.Held.ToHashSet();
        HashSet<string> reason = position.Reason.ToHashSet();
        HashSet<string> request = position.Request.ToHashSet();

        // Parts come out grouped by centre in the order the centres first appear in sections, and
        // each row's lines follow the order of RecordStates, so changing that list reorders every
        // row on both screens.
        return sections
            .GroupBy(s => s.Centre)
            .Select(centre => new Row(centre.Key, RecordStates
                .Select(w => new Line(
                    w.Word,
                    w.Tone,
                    w.State == RecordPartState.NotHeld,
                    centre.Where(s => StateOf(held.Contains(s.Key),
                        reason.Contains(s.Key) ? RecordAccessValue.Reason
                        : request.Contains(s.Key) ? RecordAccessValue.Request
                        : RecordAccessValue.None) == w.State)
                        .Select(s => s.Label).ToList()))
                .Where(l => l.Names.Count > 0).ToList()))
            .ToList();
    }

    /// <summary>
    /// Which note tiers this position can read and which it cannot.
    /// </summary>
    /// <remarks>
    /// <paramref name="ownRank"/> and <paramref name="administers"/> are the position
    /// being <em>drawn</em>: on the form that is the card a person is editing, on the
    /// page it is a position row.
    /// </remarks>
    public static IReadOnlyList<Line> NoteLines(
        IReadOnlyList<NoteTierDto> tiers, int ownRank, bool administers)
    {
        // Reach folds in administers here, unlike ApprovalLines, where administers is checked
        // beside every tier.
        int reach = NoteTierRules.Reach(ownRank, administers);
        // Widest rank first, so both lines list tiers from highest to lowest rank. A tier whose
        // rank equals reach is readable: the split is at or below against above.
        List<NoteTierDto> t = tiers.OrderByDescending(t => t.Rank).ToList();

        return Present(
            new Line("Can read", "good", false, t.Where(t => t.Rank <= reach).Select(t => t.Name).ToList(), NotesLead),
            new Line("Cannot read", "muted", true, t.Where(t => t.Rank > reach).Select(t => t.Name).ToList(), NotesLead));
    }

    /// <summary>
    /// Which approval steps this position can deal with, said in a line.
    /// </summary>
    public static IReadOnlyList<Line> ApprovalLines(
        IReadOnlyList<ApprovalTierDto> tiers, int ownRank, bool administers)
    {
        // Every tier lands in exactly one of the two lines, because the second filter is the
        // negation of the first. With administers set, every tier is in Can act and Cannot act is
        // dropped by Present.
        List<ApprovalTierDto> t = tiers.OrderByDescending(t => t.Rank).ToList();

        return Present(
            new Line("Can act", "good", false,
                t.Where(t => administers || ApprovalTierRules.Meets(ownRank, t.Rank)).Select(t => t.Name).ToList(), StepsLead),
            new Line("Cannot act", "muted", true,
                t.Where(t => !(administers || ApprovalTierRules.Meets(ownRank, t.Rank))).Select(t => t.Name).ToList(), StepsLead));
    }

    /// <summary>
    /// Only the lines that have something to say. An empty "can act" line reads as a
    /// rule and is not one — absence is already said by the row it is missing from.
    /// </summary>
    private static IReadOnlyList<Line> Present(params Line[] lines)
        => lines.Where(l => l.Names.Count > 0).ToList();

    /// <summary>
    /// The one line a tier contributes beside its rank bar and its name. It states no
    /// rank.
    /// </summary>
    public static string NoteTierNote(string tierName) => $"In the {tierName} tier";

    /// <summary>
    /// "View in Record visibility" and "Change in Record visibility".
    /// <paramref name="changes"/> is whether the person may change what they are about
    /// to be taken to see.
    /// </summary>
    public static string OpenIn(string board, bool changes) => $"{(changes ? "Change" : "View")} in {board}";

    /// <summary>
    /// A warning when every other position at the selected position's authority level
    /// stands in a different note tier; <c>null</c> when there are no other positions
    /// there or any of them shares its tier. A position may need the records but not
    /// the notes, so this is a warning, not an error.
    /// </summary>
    public static string? NoteTierOdd(
        IReadOnlyList<NoteTierPositionDto> positions, NoteTierPositionDto selected)
    {
        List<NoteTierPositionDto> others = positions
            .Where(p => p.AuthorityOrder == selected.AuthorityOrder && p.RoleId != selected.RoleId)
            .ToList();

        // Null when no other position shares the authority order, or when at least one of them
        // shares the selected note tier. Example: others in tiers 2 and 3 with selected in tier 1
        // warns, and any one other in tier 1 silences it.
        if (others.Count == 0 || !others.All(p => p.NoteTierId != selected.NoteTierId))
        {
            return null;
        }

        return $"Every other position in {selected.AuthorityLevel} stands in a different tier. That is deliberate for a position that needs the records but not the notes, and worth a look otherwise.";
    }

    /// <summary>
    /// How a part reads, as words. Colour is carried again as words ("Reason", "Request",
    /// "Not held") so it is never the only signal.
    /// </summary>
    /// <param name="Tone">A role the stylesheet colours (<c>good</c>, <c>warn</c>, <c>info</c>, <c>muted</c>), not a hue, so this stays in pure code.</param>
    /// <param name="Says">What happens for a person who does <em>not</em> hold the position.</param>
    public sealed record StateWord(RecordPartState State, string Word, string Tone, string Says);

    /// <summary>One centre: its label and the lines its parts read in.</summary>
    public sealed record Row(string Label, IReadOnlyList<Line> Lines);

    /// <summary>
    /// One reading, the names that read that way, and whether it is shown muted.
    /// <paramref name="Lead"/> carries the words that go before the names, when the line
    /// has them.
    /// </summary>
    public sealed record Line(string Word, string Tone, bool Muted, IReadOnlyList<string> Names, string? Lead = null);
}
