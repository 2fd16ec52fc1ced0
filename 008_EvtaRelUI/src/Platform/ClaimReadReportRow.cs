/*
 * Wraps one claim-read report in the display strings, tone and sort keys that a table row needs.
 * The constructor works out every value once, so each property is a fixed read-only value. Labels
 * and stage come from ClaimReadReportRules, and times are stamped through FundingText. Separate
 * tick fields let the table sort by time rather than by the printed text. Source keeps the whole
 * report within reach, and Id and IsOpen read straight from it.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Funding;
using Raldalio.Client.Import;
using Raldalio.Core;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Platform;

/// <summary>A claim-read report as a row of the Claim reads table.</summary>
public sealed class ClaimReadReportRow
{
    public ClaimReadReportRow(ClaimReadReportDto source)
    {
        Source = source;
        File = source.FileName;
        // A non-empty client name wins. Otherwise a Manual source reads "dropped on this tab" and
        // every other source reads "from a claim form".
        FileSub = source.ClientName is { Length: > 0 } c ? $"for {c}"
            : source.Source == ClaimReadReportSource.Manual ? "dropped on this tab" : "from a claim form";
        Outcome = ClaimReadReportRules.OutcomeLabel(source.Outcome);
        Wrong = ClaimReadReportRules.Summary(source.Outcome, source.Read, source.Answers, source.PageText);
        // Null answers are checked first, so AnswersFromClaim only picks between claim and typed
        // once answers exist.
        Answers = source.Answers == null ? "Not answered yet" : source.AnswersFromClaim ? "From the saved claim" : "Typed on this tab";
        // Stage is set before Status and Tone because both are derived from it.
        Stage = ClaimReadReportRules.StageOf(source);
        Status = ClaimReadReportRules.StageLabel(Stage);
        Kind = ClaimReadReportRules.KindLabel(ClaimReadReportRules.KindOf(source));
        Tone = Stage switch
        {
            ClaimReadStage.Reported or ClaimReadStage.CatchUp => FundingTone.Attention,
            ClaimReadStage.Caught => FundingTone.Ok,
            _ => FundingTone.Muted,
        };
        Checked = ClaimReadReportRules.CheckedLine(source);
        CheckedSub = source.CheckedAt is { } c2 ? FundingText.Stamp(c2) : null;
        // A report never checked sorts as 0, ahead of every checked one when sorted ascending.
        CheckedSort = source.CheckedAt?.Ticks ?? 0;
        Reported = FundingText.Stamp(source.ReportedAt);
        ReportedSub = FundingText.Or(source.ReportedByName);
        // Raw ticks are kept beside the stamped text so the column sorts by instant and not
        // alphabetically.
        ReportedSort = source.ReportedAt.Ticks;
    }

    public ClaimReadReportDto Source { get; }
    public int Id => Source.Id;
    /// <summary>
    /// Read from Source on each access rather than captured in the constructor.
    /// </summary>
    public bool IsOpen => Source.Status == ClaimReadReportStatus.Open;
    public ClaimReadStage Stage { get; }

    /// <summary>The file, first line.</summary>
    public string File { get; }
    public string FileSub { get; }

    /// <summary>What the check settled on, at a glance.</summary>
    public string Outcome { get; }
    public string Wrong { get; }
    public string Answers { get; }
    public string Status { get; }
    public string Kind { get; }
    public FundingTone Tone { get; }
    public string Checked { get; }
    public string? CheckedSub { get; }
    public long CheckedSort { get; }
    public string Reported { get; }
    public string ReportedSub { get; }
    public long ReportedSort { get; }
}
