using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;

namespace Raldalio.Tests.Client.Offline;

/// <summary>When a held item stops counting, when a reply to it is due and when it may be erased.</summary>
public class HeldItemAgesTests
{
    private static readonly DateTime Written = new(2026, 1, 1, 9, 0, 0, DateTimeKind.Utc);

    private static HeldItemRecord Record(DateTime? seen = null, DateTime? told = null)
    {
        var (old, ends) = HeldItemAges.For(Written, seen);
        return new HeldItemRecord { WrittenAtUtc = Written, ClampLowUtc = seen, OldAtUtc = old, EndsAtUtc = ends, ToldAtUtc = told };
    }

    [Fact]
    public void A_later_seen_time_moves_both_ends()
    {
        var (old, ends) = HeldItemAges.For(Written, Written.AddHours(3));
        Assert.Equal(Written.AddHours(3) + HeldItemFormat.OldAfter, old);
        Assert.Equal(Written.AddHours(3) + HeldItemFormat.EndAfter, ends);
    }

    [Fact]
    public void A_time_that_is_not_utc_is_refused()
        => Assert.Throws<ArgumentException>(() => HeldItemAges.For(DateTime.SpecifyKind(Written, DateTimeKind.Local)));

    [Theory]
    [InlineData(59, false, false)] // before the grace
    [InlineData(61, false, true)]  // due, not yet ended
    [InlineData(91, false, true)]  // ended, never told
    [InlineData(91, true, false)]  // ended and told
    public void A_reply_is_due_after_its_grace_and_once_ended_only_until_told(int days, bool told, bool due)
    {
        var record = Record(told: told ? Written.AddDays(80) : null);
        Assert.Equal(due, HeldItemAges.IsDueToTell(record, Written.AddDays(days)));
    }

    [Theory]
    [InlineData(null, 200, false)] // never told: never erased
    [InlineData(95, 100, false)]   // told, grace not passed
    [InlineData(95, 102, true)]    // ended, told a week ago
    public void An_item_is_erased_only_a_week_after_it_was_told_and_ended(int? toldDay, int nowDay, bool erase)
    {
        var record = Record(told: toldDay is { } d ? Written.AddDays(d) : null);
        Assert.Equal(erase, HeldItemAges.MayErase(record, Written.AddDays(nowDay)));
    }
}
