/*
 * Checks when a vehicle service falls due by distance, by time or by either, and which warning
 * tone and basis the result carries.
 */
using Raldalio.Core.Property;

namespace Raldalio.Tests.Core;

public class VehicleServiceRulesTests
{
    private static readonly DateTime Today = new(2026, 6, 1);
    /// <summary>
    /// Warnings start 1,000 km or 30 days before the service falls due.
    /// </summary>
    private static readonly VehicleServiceWarn Warn = new(1000, 30);

    [Theory]
    [InlineData(VehicleServiceRule.Distance, 50_500, "error", false)]   // 500 km past 50,000
    [InlineData(VehicleServiceRule.Distance, 49_500, "warn", false)]    // 500 km left, inside the warning
    [InlineData(VehicleServiceRule.Distance, 45_000, "", false)]
    [InlineData(VehicleServiceRule.Time, 60_000, "warn", true)]         // km ignored; due 20 Jun, 19 days away
    [InlineData(VehicleServiceRule.Either, 45_000, "warn", true)]       // the date warns before the km
    public void Next_answers_by_the_rule_and_the_stronger_tone(VehicleServiceRule rule, int odometer, string tone, bool byTime)
    {
        // Every 10,000 km or 12 months from the last service at 40,000 km on 20 June 2025, the
        // service falls due at 50,000 km or on 20 June 2026.
        var record = new VehicleServiceRecord(rule, 10_000, 12, 40_000, new DateTime(2025, 6, 20), odometer, null);
        var due = VehicleServiceRules.Next(record, Warn, Today)!;
        Assert.Equal(tone, due.Tone);
        Assert.Equal(byTime, due.ByTime);
    }

    [Fact]
    public void Next_is_null_with_nothing_to_count_from()
    {
        // With neither a last reading nor a last date, there is nothing to count from, so Next
        // returns null.
        var record = new VehicleServiceRecord(VehicleServiceRule.Either, 10_000, 12, null, null, 30_000, null);
        Assert.Null(VehicleServiceRules.Next(record, Warn, Today));
    }
}
