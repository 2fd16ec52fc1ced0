/*
 * Checks CostingDraft.Now on a single weekly purchase. A direct-support purchase becomes a support
 * or sleepover line with its hours worked out from the given rates. A transport purchase stays an
 * expense with no hours.
 */
using EvtaRel.UI.Profile;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Tests.UI.Profile;

public class CostingDraftTests
{
    /// <summary>
    /// Every purchase is active and weekly, so its amount is already the weekly figure.
    /// </summary>
    private static PlannedPurchaseDto Bought(string name, PurchaseCategory category, decimal weekly) =>
        new() { Name = name, Category = category, Amount = weekly, Frequency = PurchaseFrequency.Weekly, IsActive = true };

    [Theory]
    [InlineData("Support hours", PurchaseCategory.DirectSupport, CostingLineKind.Support, 10)]      // 300 a week at 30 an hour
    [InlineData("Sleepovers", PurchaseCategory.DirectSupport, CostingLineKind.Sleepover, 2)]        // 300 a week at 150 a night
    [InlineData("Taxi", PurchaseCategory.Transport, CostingLineKind.Expense, 0)]                    // not an hours package: stays an expense
    public void The_now_costing_reads_an_hours_package_at_our_rates(string name, PurchaseCategory category, CostingLineKind kind, decimal hours)
    {
        // The arguments after the purchases are 30 and 150, the rates the inline comments divide
        // by. So 300 / 30 gives 10 support hours and 300 / 150 gives 2 sleepovers.
        var line = Assert.Single(CostingDraft.Now(50_000m, 10m, [Bought(name, category, 300m)], 30m, 150m).Lines);
        Assert.Equal(kind, line.Kind);
        Assert.Equal(hours, line.Hours);
    }
}
