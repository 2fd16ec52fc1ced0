/*
 * Checks the payroll-expenses card, which AreaCardReads reads through a stubbed client. The card
 * counts every expense but groups them into one row per staff member and week. The stub's lambda
 * answers GetPayExpensesAsync and returns null for any other call name.
 */
using EvtaRel.UI.Manager;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Manager;

// /dashboard (job 8): a payroll card reads what its client call returns.
public class PayrollCardReadsTests
{
    [Fact]
    public async Task Payroll_expenses_puts_each_staff_members_week_on_one_row()
    {
        var api = ApiStub.With((name, _) => name == "GetPayExpensesAsync"
            ? Task.FromResult(new List<PayExpenseDto>
            {
                new() { StaffName = "Ana", WeekLabel = "Week of 2 Mar", Amount = 12.5m, PayCode = "EXP", Date = new DateTime(2025, 3, 3) },
                new() { StaffName = "Ana", WeekLabel = "Week of 2 Mar", Amount = 4m, Date = new DateTime(2025, 3, 4) },
                new() { StaffName = "Ben", WeekLabel = "Week of 9 Mar", Amount = 20m, Date = new DateTime(2025, 3, 10) },
            })
            : null);

        // Three expenses make two rows. Ana's two in the week of 2 Mar share one row, whose note
        // lists $12.50 with its pay code EXP and $4.00 with no code. Ben's expense is alone on its
        // row.
        var figure = await new AreaCardReads().ReadAsync("payroll-expenses", api);

        Assert.Equal("3 expenses", figure.Number);
        Assert.True(figure.Warn);
        Assert.Equal(["Ana", "Ben"], figure.Rows.Select(r => r.Title));
        Assert.StartsWith("Week of 2 Mar · $12.50 (EXP) and $4.00 · expense for ", figure.Rows[0].Note);
    }
}
