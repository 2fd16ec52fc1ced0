/*
 * Checks the mail merge helpers: filling a letter's tokens for one person, counting how many text
 * messages a length needs, and which state a broadcast is in on a given day.
 */
using Raldalio.Core.Comms;

namespace Raldalio.Tests.Core;

public class MergeFieldsTests
{
    /// <summary>
    /// The person has two name values and one other value set; the rest are null, so some tokens
    /// have nothing to fill.
    /// </summary>
    private static readonly MergePerson Ana = new("Ana", "Ana Smith", null, null, null, null, "North");

    [Fact]
    public void Fill_swaps_known_tokens_and_blanks_missing_values()
    {
        // [[first]] fills from the person, and [[clientName]] has no value, so it becomes a Blank
        // run shown by its label. The unknown [[nope]] stays in the trailing text.
        var runs = MergeFields.Fill("Kia ora [[first]], about [[clientName]] [[nope]].", Ana, "Me");

        Assert.Equal(
            [MergeSegmentKind.Text, MergeSegmentKind.Token, MergeSegmentKind.Text, MergeSegmentKind.Blank, MergeSegmentKind.Text],
            runs.Select(r => r.Kind));
        Assert.Equal("Ana", runs[1].Text);
        Assert.Equal("Client's name", runs[3].Text);
        Assert.Equal(" [[nope]].", runs[4].Text);
    }

    /// <summary>
    /// The first message holds 160 characters and each further one holds 153, so 306 (2 × 153) fits
    /// in two and 307 needs three.
    /// </summary>
    [Theory]
    [InlineData(0, 1)]
    [InlineData(160, 1)]
    [InlineData(161, 2)]
    [InlineData(306, 2)]
    [InlineData(307, 3)]
    public void TextMessages_counts_160_then_153_each(int length, int messages)
    {
        Assert.Equal(messages, InvitationWording.TextMessages(length));
    }

    [Fact]
    public void A_broadcast_shows_between_its_dates_unless_withdrawn()
    {
        var from = new DateTime(2026, 3, 1);
        var until = new DateTime(2026, 3, 10);
        // The broadcast shows from its from date through its until date inclusive, and a withdrawn
        // broadcast reads Withdrawn whatever the day.
        Assert.Equal(BroadcastState.Upcoming, CommsRules.StateOf(from, until, false, new DateTime(2026, 2, 28)));
        Assert.Equal(BroadcastState.Showing, CommsRules.StateOf(from, until, false, new DateTime(2026, 3, 10)));
        Assert.Equal(BroadcastState.Ended, CommsRules.StateOf(from, until, false, new DateTime(2026, 3, 11)));
        Assert.Equal(BroadcastState.Withdrawn, CommsRules.StateOf(from, until, true, new DateTime(2026, 3, 5)));
    }
}
