using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using Raldalio.Core.Payroll;
using Raldalio.Core.Roster;

namespace EvtaRel.UI.Manager;

/// <summary>The payroll cards read over the payroll calls the client has (see DashboardAreaCards for what each card says).</summary>
public sealed partial class AreaCardReads
{
    /// <summary>New staff invited to send their details: who has sent them back and is ready to review, and who is still to.</summary>
    private async Task<AreaFigure> PayrollNewStaffAsync(IRaldalioApiClient api)
    {
        var rows = (await Shared("new-staff", api.GetNewStaffAsync)).Where(r => !r.IsTest).ToList();
        var ready = rows.Count(r => r.Ready);
        return new AreaFigure(N(rows.Count),
            rows.Count == 0 ? "No new staff are waiting." : $"{N(ready)} ready to review, {N(rows.Count - ready)} still to send their details.",
            ready > 0)
        {
            Counts = [new("ready to review", N(ready), ready > 0), new("still to send", N(rows.Count - ready))],
            Rows = rows.OrderByDescending(r => r.Ready).ThenBy(r => r.StartsOn ?? DateTime.MaxValue)
                .Select(r => new AreaRow($"{r.Name} · {r.Position}",
                    string.Join(" · ", new[] { r.State, r.StartsOn is { } on ? "starts " + Day(on) : null, r.Outstanding }
                        .Where(x => !string.IsNullOrEmpty(x))), r.Ready)).ToList(),
            Empty = "No new staff are waiting.",
            Go = CardTarget.For("payroll-new-staff"),
        };
    }

    /// <summary>The hours, staff and lines in each pay file made, newest first.</summary>
    private async Task<AreaFigure?> HoursTrendAsync(IRaldalioApiClient api)
    {
        var runs = (await Shared("pay-run-history", api.GetPayRunHistoryAsync))
            .Where(r => r.ReplacedAt is null).OrderByDescending(r => r.PeriodStart).ToList();
        if (runs.Count == 0)
            return new AreaFigure("", "No pay file has been made in Raldalio yet.") { Go = CardTarget.For("payroll-hours-trend") };
        var last = runs[0];
        return new AreaFigure(last.Hours.ToString("N0") + " h", $"Paid for {Day(last.PeriodStart)} to {Day(last.PeriodEnd)}.")
        {
            Rows = runs.Take(8).Select(r => new AreaRow($"{Day(r.PeriodStart)} to {Day(r.PeriodEnd)}",
                $"{r.Hours:N0} h · {Plural(r.StaffPaid, "person", "people")} · {Plural(r.Lines, "line", "lines")}")).ToList(),
            Empty = "No pay file has been made in Raldalio yet.",
            Go = CardTarget.For("payroll-hours-trend"),
        };
    }

    /// <summary>Staff with a leave balance below zero, or annual leave built up past four weeks.</summary>
    private async Task<AreaFigure?> BalancesWatchAsync(IRaldalioApiClient api)
    {
        var balances = await Shared("leave-balances", api.GetLeaveBalancesAsync);
        var rows = new List<AreaRow>();
        int below = 0, past = 0;
        foreach (var s in balances.Staff.OrderBy(s => s.Name))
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

    /// <summary>Terminations waiting to be keyed into PaySauce and confirmed.</summary>
    private async Task<AreaFigure> PayChangesAsync(IRaldalioApiClient api)
    {
        var waiting = (await Shared("pending-terminations", api.GetPendingTerminationsAsync)).OrderBy(t => t.EffectiveDate).ToList();
        return new AreaFigure(N(waiting.Count),
            waiting.Count == 0 ? "No termination is waiting to be keyed in." : Plural(waiting.Count, "termination waits", "terminations wait") + " to be keyed into PaySauce.",
            waiting.Count > 0)
        {
            Rows = waiting.Select(t => new AreaRow(t.FullName,
                $"Leaves {Day(t.EffectiveDate)}" + (t.RoleName is { Length: > 0 } role ? " · " + role : ""))).ToList(),
            Empty = "No termination is waiting to be keyed in.",
            Go = CardTarget.For("payroll-pay-changes"),
        };
    }

    /// <summary>Shifts on a public holiday still to be decided as worked or taken.</summary>
    private async Task<AreaFigure> PayrollHolidaysAsync(IRaldalioApiClient api)
    {
        var holidays = (await Shared("payroll-holidays", api.GetPayrollHolidaysAsync)).Holidays
            .Where(h => h.Undecided > 0).OrderBy(h => h.Date).ToList();
        var undecided = holidays.Sum(h => h.Undecided);
        return new AreaFigure(N(undecided),
            undecided == 0 ? "Every public holiday shift is decided." : Plural(undecided, "shift", "shifts") + " on a public holiday to decide.",
            undecided > 0)
        {
            Rows = holidays.Select(h => new AreaRow($"{h.Name} · {Day(h.Date)}", $"{N(h.Undecided)} of {Plural(h.Visits, "shift", "shifts")} to decide", true)).ToList(),
            Empty = "Every public holiday shift is decided.",
            Go = CardTarget.For("payroll-holidays"),
        };
    }

    /// <summary>Expense claims approved and waiting for the pay run, and those still with a manager.</summary>
    private async Task<AreaFigure> PayrollExpensesAsync(IRaldalioApiClient api)
    {
        var expenses = await Shared("payroll-expenses", api.GetPayrollExpensesAsync);
        var toPay = expenses.Where(e => e.Standing == PayrollExpenseStanding.ToBePaid).ToList();
        var withManager = expenses.Where(e => e.Standing == PayrollExpenseStanding.WaitingForApproval).ToList();
        return new AreaFigure(N(toPay.Count),
            toPay.Count == 0 ? "Nothing is waiting to be paid." : Plural(toPay.Count, "approved expense waits", "approved expenses wait") + " for the pay run.",
            withManager.Any(e => e.Overdue))
        {
            Counts = [new("to be paid", N(toPay.Count)), new("with a manager", N(withManager.Count), withManager.Any(e => e.Overdue))],
            Rows = toPay.Concat(withManager).Select(e => new AreaRow(e.Name,
                string.Join(" · ", new[] { e.Category, (e.Approved ?? e.Claimed).ToString("C"),
                    e.Standing == PayrollExpenseStanding.ToBePaid ? "to be paid" : "with " + (e.WaitingOn ?? "a manager") }
                    .Where(x => !string.IsNullOrEmpty(x))), e.Overdue)).ToList(),
            Empty = "Nothing is waiting to be paid.",
            Go = CardTarget.For("payroll-expenses"),
        };
    }

    /// <summary>Pay queries staff raised on a shift, approved by their manager, waiting for payroll.</summary>
    private async Task<AreaFigure?> PayrollPayQueriesAsync(IRaldalioApiClient api)
    {
        var queries = (await Shared("pay-queries", api.GetPayRunPayQueriesAsync)).Where(q => !q.WithManager).ToList();
        return new AreaFigure(N(queries.Count),
            queries.Count == 0 ? "No pay query is waiting for payroll." : Plural(queries.Count, "pay query waits", "pay queries wait") + " for payroll.",
            queries.Count > 0)
        {
            Rows = queries.Select(q => new AreaRow($"{q.Name} · {q.Kind}",
                (q.Day is { } day ? Day(day) + " · " : "") + q.Asked)).ToList(),
            Empty = "No pay query is waiting for payroll.",
            Go = CardTarget.For("payroll-pay-queries"),
        };
    }
}
