/*
 * Builds three manager-home card figures from lists read through the API client: forms past their
 * target, recent Ask Raldalio questions, and feedback reports done in the newest version. Each
 * method loads its list once, then filters, sorts and groups it in memory. The results feed the
 * card's headline number, its line, its warn flag, its count chips and its rows.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The figures behind the manager home's cards, read from endpoints that are already live.
/// </summary>
public sealed partial class AreaCardReads
{
    /// <summary>What is missed — forms that are past their target, and who they are waiting on.</summary>
    public async Task<AreaFigure> MissedAtRiskAsync(IRaldalioApiClient api)
    {
        // Only rows flagged Overdue are kept, oldest target first. A row with no DueAt is sorted
        // as DateTime.MaxValue, so it comes last.
        List<FormListRowDto> forms = await CommsTeamFormsAsync(api);
        List<FormListRowDto> missed = forms.Where(f => f.Overdue).OrderBy(f => f.DueAt ?? DateTime.MaxValue).ToList();

        // Named by WHO, because that is what a manager can act on.
        var byWaiting = missed
            .Where(f => !string.IsNullOrEmpty(f.WaitingOn))
            .GroupBy(f => f.WaitingOn)
            .OrderByDescending(g => g.Count())
            .ThenBy(g => g.Key)
            .Take(2)
            .ToList();

        // The first chip is the overdue total. After it come up to two waiting-on groups, largest
        // first, with ties in name order: waiting on A three times, B three times and C once shows
        // A and B. Every row is flagged true. A row drops the "who · " prefix only when WaitingOn
        // is null.
        return new AreaFigure(
            Number: N(missed.Count),
            Line: missed.Count == 0
                ? "No form is past its target."
                : Plural(missed.Count, "form", "forms") + " past their target.",
            Warn: missed.Count > 0)
        {
            Counts =
            [
                new AreaCount("overdue", N(missed.Count), Warn: missed.Count > 0),
                .. byWaiting.Select(g => new AreaCount(g.Key, N(g.Count()), Warn: false)),
            ],
            Rows = missed.Select(f => new AreaRow(
                CommsFormName(f),
                (f.WaitingOn != null ? f.WaitingOn + " · " : "")
                    + (CommsDaysSince(f.DueAt) == 0
                        ? "past its target today"
                        : Plural(CommsDaysSince(f.DueAt), "day", "days") + " past its target"),
                true)).ToList(),
            Empty = "No form is past its target.",
        };
    }

    /// <summary>
    /// What students have RECENTLY ASKED — Ask Raldalio reports, newest first. The figures cover the
    /// last seven days; the rows show the latest questions.
    /// </summary>
    public async Task<AreaFigure> RecentQuestionsAsync(IRaldalioApiClient api)
    {
        List<FeedbackReportDto> reports = await FeedbackReportsAsync(api);
        // The Ask Raldalio reports that are not dismissed, newest first. The rows take the first
        // 12 of this list whatever their age, while the figures use only the seven-day window.
        List<FeedbackReportDto> live = reports
            .Where(r => r.Kind == FeedbackKind.AskRaldalio && r.Stage != FeedbackStage.Dismissed)
            .OrderByDescending(r => r.SentAt).ToList();

        // The cutoff is seven days before the current UTC time. Because the test is >=, a report
        // sent exactly at the cutoff still counts.
        DateTime since = DateTime.UtcNow.AddDays(-7);
        List<FeedbackReportDto> thisWeek = live.Where(r => r.SentAt >= since).ToList();

        // This adds up the per-report values from NotHelpfulCount rather than counting reports.
        // Any total above zero turns on the warning for the whole card.
        int notHelpful = thisWeek.Sum(NotHelpfulCount);
        // The most-asked QuestionArea group. OrderByDescending keeps input order on ties, so among
        // equal groups the one holding the newest question wins. It is null when the week is
        // empty, and then its chip is left out.
        var areaAsked = thisWeek.GroupBy(QuestionArea)
            .OrderByDescending(x => x.Count()).FirstOrDefault();

        // The "people" chip counts the distinct SentById values in the week.
        return new AreaFigure(
            Number: N(thisWeek.Count),
            Line: thisWeek.Count == 0 ? "Nobody asked anything in the last 7 days." : "Questions asked in the last 7 days.",
            Warn: notHelpful > 0)
        {
            Counts =
            [
                new AreaCount("people", N(thisWeek.Select(r => r.SentById).Distinct().Count()), Warn: false),
                new AreaCount("not helpful", N(notHelpful), Warn: notHelpful > 0),
                .. (areaAsked != null
                    ? new[] { new AreaCount($"on {areaAsked.Key}", N(areaAsked.Count()), Warn: false) }
                    : Array.Empty<AreaCount>()),
            ],
            Rows = live.Take(12).Select(QuestionRow).ToList(),
            Empty = "Nobody has asked Ask Raldalio anything yet.",
        };
    }

    /// <summary>What was done in the newest version — reports marked done, grouped by the version they were done in.</summary>
    public async Task<AreaFigure> FeedbackDoneInVersionAsync(IRaldalioApiClient api)
    {
        List<FeedbackReportDto> reports = await FeedbackReportsAsync(api);
        List<FeedbackReportDto> done = reports.Where(r => r.Stage == FeedbackStage.Done).ToList();
        // DoneInVersion goes through Version.TryParse, which returns false for null. Reports whose
        // value does not parse drop out of source, but they still count in "done in all".
        var source = done.Select(r => (Item: r, V: Version.TryParse(r.DoneInVersion, out Version? parsed) ? parsed : null))
            .Where(x => x.V != null).ToList();
        // Version compares component by component as numbers, so 1.10 ranks above 1.9, and
        // newest[0] is the highest version present.
        var newest = (from v in source.Select(x => x.V).Distinct()
                      orderby v descending
                      select v).Take(2).ToList();
        // For versions 1.2, 1.10 and 1.10, newest[0] is 1.10 and inNewest is 2. Version's ==
        // compares values, not references.
        int inNewest = newest.Count == 0 ? 0 : source.Count(x => x.V == newest[0]);

        // Only reports in the newest version become rows, highest Id first. The line and the first
        // chip fall back when no version parsed.
        return new AreaFigure(
            Number: N(inNewest),
            Line: newest.Count == 0
                ? "No report is marked done in a version yet."
                : $"{Plural(inNewest, "report", "reports")} done in version {newest[0]}.",
            Warn: false)
        {
            Counts =
            [
                .. (newest.Count > 0
                    ? new[] { new AreaCount($"done in {newest[0]}", N(inNewest), Warn: false) }
                    : Array.Empty<AreaCount>()),
                new AreaCount("done in all", N(done.Count), Warn: false),
            ],
            Rows = source
                .Where(x => x.V == newest[0])
                .OrderByDescending(x => x.V)
                .ThenByDescending(x => x.Item.Id)
                .Select(x => new AreaRow(
                    $"#{x.Item.Id} · {FeedbackClip(FeedbackText.Title(x.Item.Heading, x.Item.Words))}",
                    $"{FeedbackText.KindLabel(x.Item.Kind)} · done in {x.Item.DoneInVersion} · {x.Item.SentByName ?? "Someone"}",
                    false))
                .ToList(),
            Empty = "No report is marked done yet.",
        };
    }
}
