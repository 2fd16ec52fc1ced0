/*
 * Checks the pure rules behind held offline work. The first rule turns a list of item states, plus
 * extra unread and newer items, into waiting and needs-you counts. The stored index must give back
 * the counts it was built from. A capabilities read maps to one outbox gate state for a named
 * family. Each test builds its inputs inline and calls a static rule directly, so no test depends
 * on shared state or run order.
 */
using Raldalio.Application.DTOs.Offline;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;

namespace Raldalio.Tests.Client;

/// <summary>How held work is counted and stored, and when the outbox's gate lets a family through.</summary>
public class HeldItemRulesTests
{
    [Fact]
    public void Counting_takes_waiting_and_needs_you_from_the_states_and_adds_what_could_not_be_read()
    {
        // SetAside lands in neither count, since needs-you comes out as 1 for the single NeedsYou
        // entry and waiting is accounted for without it.
        var counts = HeldItemCounting.Count(
            [HeldItemState.Held, HeldItemState.WaitingForHand, HeldItemState.NeedsYou, HeldItemState.SetAside],
            notReadNow: 2, newer: 1);

        Assert.Equal(5, counts.Waiting);   // Held, WaitingForHand, the two unread, the newer one
        Assert.Equal(1, counts.NeedsYou);
    }

    /// <summary>
    /// A negative notReadNow throws ArgumentOutOfRangeException even when the state list is empty.
    /// </summary>
    [Fact]
    public void Counting_refuses_a_negative_extra()
        => Assert.Throws<ArgumentOutOfRangeException>(() => HeldItemCounting.Count(Array.Empty<HeldItemState>(), notReadNow: -1));

    [Fact]
    public void The_index_gives_back_the_counts_it_was_made_from()
    {
        // Four distinct values make any two fields swapped during the round trip through the index
        // show up as a failure.
        var counts = new HeldWorkCounts(Waiting: 4, NeedsYou: 3, OnOldKey: 2, CanStillSend: 1);
        Assert.Equal(counts, HeldItemsIndex.From(counts).ToCounts());
    }

    /// <summary>
    /// Any outcome other than Found decides the gate on its own. NotFound shuts it as Off, while
    /// SignedOut, Unreachable and Failed each keep a state of their own. With Found, a family state
    /// other than on or starting, such as paused, also gives Off.
    /// </summary>
    [Theory]
    [InlineData(HeldCapabilitiesOutcome.NotFound, null, OutboxGateState.Off)]
    [InlineData(HeldCapabilitiesOutcome.SignedOut, null, OutboxGateState.SignedOut)]
    [InlineData(HeldCapabilitiesOutcome.Unreachable, null, OutboxGateState.Unreachable)]
    [InlineData(HeldCapabilitiesOutcome.Failed, null, OutboxGateState.Unanswered)]
    [InlineData(HeldCapabilitiesOutcome.Found, " On ", OutboxGateState.Open)]
    [InlineData(HeldCapabilitiesOutcome.Found, "starting", OutboxGateState.Starting)]
    [InlineData(HeldCapabilitiesOutcome.Found, "paused", OutboxGateState.Off)]
    public void The_gate_reads_the_outcome_then_the_family_state(HeldCapabilitiesOutcome outcome, string? state, OutboxGateState gate)
    {
        // Only Found carries a DTO. The family is stored as NOTES with a padded, capitalised state
        // but looked up as notes, so both the family match and the state match must ignore case,
        // and the state must be trimmed.
        var read = outcome == HeldCapabilitiesOutcome.Found
            ? HeldCapabilitiesRead.Of(new OfflineCapabilitiesDto { Families = [new OfflineFamilyDto { Family = "NOTES", State = state! }] }, null)
            : HeldCapabilitiesRead.Not(outcome);
        Assert.Equal(gate, OutboxGate.Decide(read, "notes"));
    }

    [Fact]
    public void A_family_the_server_does_not_name_stays_shut()
    {
        var read = HeldCapabilitiesRead.Of(new OfflineCapabilitiesDto { Families = [new OfflineFamilyDto { Family = "notes", State = "on" }] }, null);
        // A family missing from the server's list gives Off, the same state as NotFound, rather
        // than an error.
        Assert.Equal(OutboxGateState.Off, OutboxGate.Decide(read, "journals"));
    }
}
