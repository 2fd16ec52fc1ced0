using System.Collections.Generic;
using Raldalio.Application.DTOs.Medications;

namespace Raldalio.Client.Residential
{
    // Pure decisions for the Residential Centre.
    //
    // Every overview, safeguarding, due-time and administration judgement lives
    // here as a plain function, so it runs the same in a headless test as it
    // does under a view.
    public static partial class ResidentialCentreRules
    {
        // One administration-round summary — the row the shift goes through.
        public sealed partial record RoundCell;

        // One live board row — what the state means and what, if anything, the
        // row invites.
        public sealed record DueRow(
            BoardLineDto Line,
            string State,
            string Tone,
            bool CanRecord,
            string Sub,
            string? SubTone = null,
            string Action = "Record");

        // One thing that did not happen, with the legally required reason.
        public sealed record NotGivenNote(string Title, string Meta, string Why, bool Critical);

        // One route-variant-aware PRN line with the open it earns.
        public sealed record PrnRow(BoardLineDto Line, string Sub, bool CanRecord);

        // One line of the right rail's attention queue, keeping the resident it
        // belongs to.
        public sealed record AttentionItem(BoardResidentDto Resident, BoardLineDto Line, string Sub);

        // One named sequence of the attention rail — a count and a flow.
        public sealed record AttentionGroup(string Name, string Flow, IReadOnlyList<AttentionItem> Items);

        // One cell of the HOME register — a count the room reads without
        // opening anything.
        public sealed record SafetyTile(
            string Label, string Value, string Sub, string Tone = null, bool Opens = false);

        // One centre-level figure: the number the home leads with + its label +
        // tone + the tab and pane the figure opens (Tab = tab key, Pane = section
        // id within the tab), carried as plain strings.
        public sealed partial record PropertyFigure(string Value, string Label, string Tone, string Tab, string Pane);
    }
}
