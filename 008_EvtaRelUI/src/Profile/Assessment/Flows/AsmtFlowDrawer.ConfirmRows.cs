/*
 * Chooses the label and line rows that the flow drawer shows before a step is confirmed, so each
 * flow says what it will act on. The Facts getter first hands routine flows to RoutineFacts. Every
 * other flow is matched on Request.Flow in a switch whose arms also test the stage, the item in
 * hand (ItemRisk or ItemObjective), and Session and A state. Each row is built by Row, and By adds
 * an optional "by" name after the approval and made-live stamps. A flow name that matches no arm,
 * or whose guards all fail, yields an empty list.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using EvtaRel.UI.Profile.Assessment.Domain;

namespace EvtaRel.UI.Profile.Assessment.Flows;

public partial class AsmtFlowDrawer : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The label and line rows a flow confirms with. A routine flow brings its own rows, a
    /// drafting flow at its second stage shows none, and a flow with no item in hand shows none.
    /// </summary>
    private IReadOnlyList<KeyValuePair<string, string>> Facts
    {
        // The list is rebuilt on every read, so it follows the current stage, item and session
        // with nothing cached between renders. An empty list means there are no rows to show, not
        // that something failed.
        get
        {
            // Routine flows are settled before the switch, so their rows come from RoutineFacts
            // even when Request.Flow would also match an arm below.
            if (IsRoutineFlow)
                return RoutineFacts();

            // Arms are tried top to bottom and the first match wins, so order matters. The stage-2
            // drafting arm hides every later draft arm. In "decide" a risk is checked before an
            // objective, and an ended objective (EndedRecord) before a live one. A path draft is
            // checked before a plain draft. In "submit", a set NoReviewerWords wins whatever
            // Refused is. In "remove", ?? binds before ?:, so with no objective and a new risk the
            // row reads "New". With neither item the chain falls to false and the row reads
            // "Already on the plan". GmNotes counts of 0, 1 and 3 read "None", "1 place" and "3
            // places".
            return Request.Flow switch
            {
                "draft" or "draft-about" or "draft-domain" or "draft-risk" when _stage == 2 => [],
                "decide" when ItemRisk is { } risk => [
                    Row("The risk", ItemText),
                    Row("Level", DomainVocab.RiskLevel(risk.Probability, risk.Severity) is { } level
                        ? $"{level} · {DomainVocab.Likelihoods.First(l => l.Item1 == risk.Probability).Item2} × {DomainVocab.Severities.First(s => s.Item1 == risk.Severity).Item2}"
                        : "Not rated"),
                    Row("Reviewed", A.Previous is { } reviewed ? AssessmentWords.Stamp(reviewed.Date) : "Not reviewed yet")],
                "decide" when ItemObjective is { } ended && EndedRecord => [
                    Row($"The {ItemNoun}", ItemText),
                    Row("State", DomainVocab.StateWord(ended)),
                    IsNeed
                        ? Row("Routines", ended.Routines.Count != 0
                            ? $"{ended.Routines.Count} · off the phone{(ended.LiveEndedOn is { } since ? " since " + AssessmentWords.Stamp(since) : string.Empty)}"
                            : "None")
                        : Row("Last journal", ended.LastJournal is { } last
                            ? AssessmentWords.Stamp(last)
                            : ended.LiveEndedOn is { } endedOn ? "None since " + AssessmentWords.Stamp(endedOn) : "None recorded")],
                "decide" when ItemObjective is { } objective => [
                    Row($"The {ItemNoun}", ItemText),
                    Row("State", DomainVocab.StateWord(objective)),
                    IsNeed
                        ? Row("Routines", objective.Routines.Count == 0 ? "None" : Count(objective.Routines.Count, "routine", "routines"))
                        : Row("Progress", ObjectiveRow.Progress(objective) ?? "No ladder or milestones yet"),
                    IsNeed
                        ? Row("Last review", A.Previous is { } previous ? AssessmentWords.Stamp(previous.Date) : "Not reviewed yet")
                        : Row("Last journal", objective.LastJournal is { } journal ? AssessmentWords.Stamp(journal) : "None recorded")],
                "draft" when PathDraft && ItemObjective is { } goal => [
                    Row("The goal", ItemText),
                    Row("The path now", PathNowFact(goal)),
                    Row("Pinned", "The journals pinned against it and the notes pinned for this review, since the last one. Nothing else is read"),
                    Row("The write-up", NotesFact)],
                "draft" when ItemObjective is not null => [
                    Row($"The {ItemNoun}", ItemText),
                    Row("Pinned", "The journals pinned against it and the notes pinned for this review, since the last one. Nothing else is read"),
                    Row("Last review", A.Previous is { } prev ? $"{AssessmentWords.Stamp(prev.Date)} — its Where we are, What staff do and Safeguards" : "None — this is its first review"),
                    Row("The write-up", NotesFact)],
                "draft-risk" when ItemRisk is { } risk => [
                    Row("The risk", ItemText),
                    Row("Level", DomainVocab.RiskLevel(risk.Probability, risk.Severity) is { } z ? $"{z} — stays yours to set" : "Not rated — stays yours to set"),
                    Row("The write-up", NotesFact)],
                "draft-about" => [
                    Row("Sections", AboutFact),
                    Row("The write-up", NotesFact),
                    Row("The domains", DomainsFact),
                    Row("Pinned", $"The journals and notes pinned for {Session.FirstName} since the last review. Nothing else is read"),
                    Row("Last plan", A.Previous is { } p ? $"{AssessmentWords.Stamp(p.Date)} — and what it said in each section" : "None — this is the first plan")],
                "draft-domain" when DraftDomain is { } d => [
                    Row("The domain", d.IsRated ? $"{d.Name} · rated {d.NewRating}{(d.TargetRating is { } t ? $", aiming for {t}" : string.Empty)}" : $"{d.Name} · not rated yet"),
                    Row("The write-up", NotesFact),
                    Row("Pinned", "The journals pinned in this domain and the notes pinned for this review. Nothing else is read"),
                    Row("Holds now", HoldsFact(d.LifeDomainId))],
                "helper" when HelperIndex is null && PickableParticipants.Count == 0 && A.Extras.Participants.Count == 0 => [Row("Who took part", $"Nobody but {Session.FirstName} is recorded yet. Name the person here.")],
                "submit" when Session.NoReviewerWords is not null => [
                    Row("Type", AssessmentWords.TypeName(A.AssessmentType)),
                    Row("Goes to", "Nobody can review it yet"),
                    Row("Written by", $"{AuthorWord}, over {Days(A.DateCreated)}")],
                "submit" when !Refused => [
                    Row("Type", AssessmentWords.TypeName(A.AssessmentType)),
                    Row("Goes to", Session.ReviewerWord),
                    Row("Written by", $"{AuthorWord}, over {Days(A.DateCreated)}")],
                "submit" => [
                    Row("Type", AssessmentWords.TypeName(A.AssessmentType)),
                    Row("Goes to", Session.ReviewerWord),
                    Row("Outstanding", $"{Session.Blocks.Count}, each listed on the page behind this with the step it belongs to")],
                "finalise-direct" when !Refused => [Row("Type", AssessmentWords.TypeName(A.AssessmentType)), Row("Review", "None: your organisation does not review this author"), Row("Written by", $"{AuthorWord}, over {Days(A.DateCreated)}")],
                "finalise-direct" => [Row("Type", AssessmentWords.TypeName(A.AssessmentType)), Row("Outstanding", $"{Session.Blocks.Count}, each listed on the page behind this with the step it belongs to")],
                "approve" when Refused => [Row("Submitted", $"{AssessmentWords.Stamp(A.SubmittedDate)} by {Author}"),
                    Row("Outstanding", string.Join("; ", Session.Blocks.Select(b => b.Title)))],
                "approve" => [Row("Submitted", $"{AssessmentWords.Stamp(A.SubmittedDate)} by {Author}"),
                    Row("Type", AssessmentWords.TypeName(A.AssessmentType)),
                    Row("Notes for you", string.IsNullOrWhiteSpace(A.Extras.NotesForApprover) ? "None written" : $"“{A.Extras.NotesForApprover}”")],
                "return" => [Row("Goes back to", $"{Author}, service manager"), Row("Reopens as", "Draft, where it was left")],
                "take-review" => [
                    Row("In review with", $"{Holder}, general manager"),
                    Row("Since", A.GmHeldAt is { } at ? $"{at:d MMM yyyy, h:mm tt}" : "Not recorded"),
                    Row("Their notes so far", A.Extras.GmNotes.Count switch
                    {
                        0 => "None",
                        1 => "1 place",
                        var count => $"{count} places",
                    })],
                "liven" => A.ReadyToFinalise
                    ? [Row("Approved", $"{AssessmentWords.Stamp(A.ReviewedDate)}{By(A.ReviewedByName)}"), Row("Agreement", A.NeedsNoAgreement ? "None needed for a checkpoint" : "Signed")]
                    : [Row("Approved", $"{AssessmentWords.Stamp(A.ReviewedDate)}{By(A.ReviewedByName)}"),
                        Row("Agreement", "Not signed"),
                        Row("Last made live", A.LivenedDate is { } l ? $"{AssessmentWords.Stamp(l)}{By(A.LivenedByName)}" : "Not yet")],
                "move" when ItemObjective is { } o => [Row($"The {ItemNoun}", ItemText),
                    Row("Now in", DomainName(o.LifeDomainId)),
                    Row("Carries with it", "The ladder, the milestones, and every journal tagged to them")],
                "move" when ItemRisk is { } k => [Row("The risk", ItemText),
                    Row("Category", k.Category is { Length: > 0 } cat ? cat : "Not set"),
                    Row("Now in", DomainName(k.LifeDomainId)),
                    Row("Carries with it", "Its level, its safeguards and its review history")],
                "move" => [Row($"The {ItemNoun}", ItemText), Row("Now in", DomainName(ItemDomainId))],
                "remove" => [
                    Row($"The {ItemNoun}", ItemText),
                    Row("Added", $"At this review, by {AuthorWord}"),
                    Row("State", ItemObjective?.IsNew ?? ItemRisk?.IsNew ?? false ? "New — it has never been submitted" : "Already on the plan — it cannot be removed, only ended")],
                _ => [],
            };
        }
    }

    /// <summary>One label and line row of the facts panel.</summary>
    private static KeyValuePair<string, string> Row(string label, string line) => new(label, line);

    /// <summary>
    /// Returns " by " and the name, with a leading space so it can follow a stamp directly. For a
    /// null, empty or whitespace name it returns an empty string, so the "Approved" and "Last made
    /// live" lines then read as the stamp alone. A name N gives the stamp followed by " by N".
    /// </summary>
    private static string By(string? name) => string.IsNullOrWhiteSpace(name) ? string.Empty : $" by {name}";
}
