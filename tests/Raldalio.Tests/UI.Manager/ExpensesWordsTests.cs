/*
 * Checks the wording helpers for expense claims: what is owed, the count-and-total line, the
 * approved note, and how receipt dates read.
 */
using EvtaRel.UI.Payroll;
using Raldalio.Application.DTOs.Payroll;

namespace Raldalio.Tests.UI.Manager;

public class ExpensesWordsTests
{
    [Fact]
    public void What_is_owed_is_the_approved_amount_else_the_claim()
    {
        var claims = new[]
        {
            new PayrollExpenseDto { Claimed = 100m, Approved = 60m },
            new PayrollExpenseDto { Claimed = 40m },
        };

        Assert.Equal(60m, ExpensesWords.Amount(claims[0]));
        Assert.Equal(40m, ExpensesWords.Amount(claims[1]));
        // Here 60 plus 40 gives a total of 100 after the count of 2, and an empty list reads None.
        Assert.StartsWith("2 · ", ExpensesWords.CountAndTotal(claims));
        Assert.Contains("100", ExpensesWords.CountAndTotal(claims));
        Assert.Equal("None", ExpensesWords.CountAndTotal([]));
    }

    [Theory]
    [InlineData(100, 60, true)]
    [InlineData(100, 100, false)]
    [InlineData(100, null, false)]
    public void Only_a_cut_says_how_much_less(int claimed, int? approved, bool said)
    {
        var c = new PayrollExpenseDto { Claimed = claimed, Approved = approved };

        // The note appears only when an approved amount is set and is below the claim.
        Assert.Equal(said, ExpensesWords.ApprovedSub(c) is not null);
    }

    [Fact]
    public void Receipts_read_as_one_day_or_a_range()
    {
        var first = new DateTime(2025, 3, 3);

        // A receipt with no first date reads Not recorded, and one within a single day reads as
        // that day. A span reads from its first day to its last.
        Assert.Equal("Not recorded", ExpensesWords.Receipts(new PayrollExpenseDto { LastReceipt = first }));
        Assert.Equal(ExpensesWords.Day(first), ExpensesWords.Receipts(new PayrollExpenseDto { FirstReceipt = first, LastReceipt = first.AddHours(3) }));
        Assert.StartsWith("3 Mar to 9 Mar", ExpensesWords.Receipts(new PayrollExpenseDto { FirstReceipt = first, LastReceipt = first.AddDays(6) }));
    }
}
