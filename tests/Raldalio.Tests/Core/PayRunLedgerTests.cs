/*
 * Checks the payroll ledger's static functions with inputs built in memory. Sources matches
 * approved expenses against pay lines by a key built from an expense's source and id, so a line
 * settles only the expense of its own source. TotalsOf folds a set of pay lines into one Totals
 * record.
 */
using Raldalio.Core.Payroll;

namespace Raldalio.Tests.Core;

public class PayRunLedgerTests
{
    [Fact]
    public void An_expense_settles_only_under_its_own_store_key()
    {
        var expenses = new[]
        {
            new PayExpense(PayExpenseSource.Claim, 42, 7, "W7", "Ana", "Smith", 10m),
            new PayExpense(PayExpenseSource.OtherMileage, 42, 7, "W7", "Ana", "Smith", 12m),
        };
        var lines = new[] { new PayLine { ExpenseSource = PayExpenseSource.OtherMileage, ExpenseId = 42, StaffId = 7 } };

        var sources = PayRunLedger.Sources([], new HashSet<string>(), expenses, lines);

        // The claim and the mileage expense share id 42 and staff 7 and differ only in source, so
        // the mileage line settles only the mileage expense. The verdicts are asserted in the
        // order the expenses were given.
        Assert.Equal([PaySourceVerdict.NotPaid, PaySourceVerdict.Lines], sources.Select(s => s.Verdict));
        Assert.NotEqual(PayRunLedger.ExpenseKey(PayExpenseSource.Claim, 42), PayRunLedger.ExpenseKey(PayExpenseSource.OtherMileage, 42));
    }

    [Fact]
    public void An_approved_expense_with_no_line_in_the_file_remains_for_the_next_run()
    {
        var expenses = new[] { new PayExpense(PayExpenseSource.Claim, 5, 7, "W7", "Ana", "Smith", 10m) };

        // With no lines at all, the approved expense still comes back, marked NotPaid, so it stays
        // for a later run.
        var sources = PayRunLedger.Sources([], new HashSet<string>(), expenses, []);

        Assert.Equal(PaySourceVerdict.NotPaid, Assert.Single(sources).Verdict);
    }

    [Fact]
    public void Totals_count_hours_on_shift_and_travel_lines_and_staff_with_a_shift()
    {
        var lines = new[]
        {
            new PayLine { Kind = PayLineKind.Shift, Total = 6, StaffId = 1, ShiftId = 10 },
            new PayLine { Kind = PayLineKind.Travel, Total = 1, StaffId = 1 },
            new PayLine { Kind = PayLineKind.Mileage, Total = 30, StaffId = 2 },
            new PayLine { Kind = PayLineKind.Reimbursement, Total = 12.5, StaffId = 2 },
        };

        var totals = PayRunLedger.TotalsOf(lines);

        // The expected values against the lines are 4 lines, and 1 staff member with a shift,
        // since staff 2 has only mileage and a reimbursement. Hours are 7, from the shift's 6 plus
        // the travel's 1. Mileage of 30 and the 12.5 reimbursed are kept apart from the hours.
        Assert.Equal(new PayRunLedger.Totals(4, 1, 7, 30, 12.5m), totals);
    }
}
