using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Enums;
using Raldalio.Core.Forms;
using Raldalio.Core.Payroll;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Manager;

/// <summary>What LevelAsync and the payroll reads of AreaCardReads.Payroll call and no other part holds.</summary>
public sealed partial class AreaCardReads
{
    /// <summary>The line of a card whose read failed.</summary>
    private const string Unknown = "It could not be read just now.";

    /// <summary>How many months of pay files the hours trend reads.</summary>
    private const int HistoryMonths = 6;

    private static string N(double n) => n.ToString("N0");

    /// <summary>The sessions waiting for approval, in the teams the dashboard is narrowed to or everywhere.</summary>
    private static string PlaceWaiting(int count, int[]? teamIds) =>
        (count == 0 ? "No sessions are" : Plural(count, "session is", "sessions are")) + " waiting for approval"
        + (teamIds is { Length: > 0 } ? " in " + Plural(teamIds.Length, "team", "teams") : "") + ".";

    /// <summary>The cards that read what waits on a decision.</summary>
    private Task<AreaFigure>? ReadForms(string card, IRaldalioApiClient api) => card switch
    {
        "expenses-to-approve" => FormsToApproveAsync(api, SystemForms.Expense),
        "pay-queries-to-approve" => FormsToApproveAsync(api, SystemForms.PayQuery),
        "ideas-to-decide" => FeedbackConsideringAsync(api),
        _ => null,
    };

    /// <summary>The reports of one kind still open, oldest first, counted by stage.</summary>
    private async Task<AreaFigure> FeedbackOpenAsync(IRaldalioApiClient api, FeedbackKind kind)
    {
        var open = (await FeedbackReportsAsync(api)).Where(r => r.Kind == kind && FeedbackText.IsOpen(r.Stage)).OrderBy(r => r.SentAt).ToList();
        return new AreaFigure(N(open.Count), open.Count == 0 ? "Nothing of this kind is open." : Plural(open.Count, "report is", "reports are") + " open.")
        {
            Counts = open.GroupBy(r => r.Stage).OrderBy(g => g.Key)
                .Select(g => new AreaCount(FeedbackText.StageLabel(g.Key, kind).ToLowerInvariant(), N(g.Count()))).ToList(),
            Rows = open.Select(r => new AreaRow($"#{r.Id} {FeedbackText.Title(r.Heading ?? "", r.Words)}",
                FeedbackText.StageLabel(r.Stage, r.Kind, r.DoneInVersion) + " · sent " + Day(NzClock.ToNz(r.SentAt)))).ToList(),
            Empty = "Nothing of this kind is open.",
        };
    }

    /// <summary>The reports planned and not yet done, longest planned first.</summary>
    private async Task<AreaFigure> FeedbackToActionAsync(IRaldalioApiClient api)
    {
        var planned = (await FeedbackReportsAsync(api)).Where(r => r.Stage == FeedbackStage.Planned).OrderBy(r => r.ModifiedAt ?? r.SentAt).ToList();
        return new AreaFigure(N(planned.Count), planned.Count == 0 ? "Nothing planned is waiting to be done." : Plural(planned.Count, "planned report waits", "planned reports wait") + " to be done.")
        {
            Rows = planned.Select(r => new AreaRow($"#{r.Id} {FeedbackText.KindLabel(r.Kind)} · {FeedbackText.Title(r.Heading ?? "", r.Words)}",
                "planned since " + Day(NzClock.ToNz(r.ModifiedAt ?? r.SentAt)))).ToList(),
            Empty = "Nothing planned is waiting to be done.",
        };
    }

    /// <summary>The level behind the new staff card: its figure for the current run.</summary>
    private async Task<AreaLevel> PayrollNewStaffLevelAsync(IRaldalioApiClient api, DateTime? week) => (await PayrollNewStaffAsync(api))!;

    /// <summary>The new staff card's line: the weekend forms open for the run, and their shifts with no pay code.</summary>
    private static string NewStaffLine(List<FormListRowDto>? near, int payCodes) =>
        near is null ? Unknown
        : near.Count == 0 ? "No new staff have a weekend form open for this run."
        : Plural(near.Count, "weekend form is", "weekend forms are") + " open for this run"
            + (payCodes == 0 ? "." : ", with " + Plural(payCodes, "shift", "shifts") + " that have no pay code.");

    /// <summary>Staff with a leave balance below zero, or annual leave built up past four weeks, from the dashboard's balances.</summary>
    private AreaFigure? BalancesWatchAsync(DashboardResponseDto dashboard)
    {
        var rows = new List<AreaRow>();
        int below = 0, past = 0;
        foreach (var s in (dashboard.LeaveBalances?.Staff ?? []).OrderBy(s => s.Name))
            foreach (var c in s.Cards)
            {
                var words = LeaveRequestRules.BalanceWords(c.Type, c.Available);
                if (c.Available < 0)
                {
                    below++;
                    rows.Add(new AreaRow(s.Name, $"{LeaveRequestRules.NameOf(c.Type)} below zero · {words}", true));
                }
                else if (c.Type == LeaveBalanceType.AL4W && Weeks(c.Available, LeaveRequestRules.UnitsOf(c.Type), s.AverageHours) > 4)
                {
                    past++;
                    rows.Add(new AreaRow(s.Name, $"{LeaveRequestRules.NameOf(c.Type)} past four weeks · {words}"));
                }
            }
        return new AreaFigure(N(below + past),
            below + past == 0 ? "No leave balance to watch." : $"{N(below)} below zero, {N(past)} with annual leave past four weeks.", below > 0)
        {
            Counts = [new("below zero", N(below), below > 0), new("past four weeks", N(past))],
            Rows = rows,
            Empty = "No leave balance to watch.",
            Go = CardTarget.For("payroll-balances-watch"),
        };

        // A balance in weeks; hours are turned into weeks by the person's average weekly hours.
        static double? Weeks(double amount, LeaveBalanceUnits units, double averageHours) => units switch
        {
            LeaveBalanceUnits.Weeks => amount,
            LeaveBalanceUnits.Days => amount / 5,
            _ => averageHours > 0 ? amount / averageHours : null,
        };
    }

    /// <summary>Pay queries still open, who each waits on, longest waiting first.</summary>
    private AreaFigure? PayrollPayQueriesAsync(List<FormListRowDto> rows)
    {
        var open = rows.Where(r => r.TypeKey == SystemForms.PayQuery && PayFormOpen(r)).OrderBy(r => r.WaitingSince ?? r.ModifiedAt).ToList();
        return new AreaFigure(N(open.Count),
            open.Count == 0 ? "No pay query is waiting on anyone." : Plural(open.Count, "pay query waits", "pay queries wait") + " on someone to approve it.",
            open.Any(r => r.Overdue))
        {
            Rows = open.Select(r => new AreaRow(r.AuthorName + (PayFormWith(r) is { } who ? " · " + who : ""), r.Detail ?? r.Status, r.Overdue)).ToList(),
            Empty = "No pay query is waiting on anyone.",
            Go = CardTarget.For("payroll-pay-queries"),
        };
    }
}
