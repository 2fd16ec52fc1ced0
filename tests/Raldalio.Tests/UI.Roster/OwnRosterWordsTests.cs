/*
 * Checks the words OwnRosterWords.State gives an invoice's stage, which depend on whether the
 * viewer is the client and whether they may claim.
 */
using EvtaRel.UI.Appointments.Own;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Tests.UI.Roster;

/// <summary>The invoice's stage as the own-work page titles it (OwnRosterWords.State): the client
/// is asked to act, the worker is told who is waiting.</summary>
public class OwnRosterWordsTests
{
    [Theory]
    [InlineData(OwnInvoiceState.AwaitingApproval, true, true, "Waiting for you to approve it")]
    [InlineData(OwnInvoiceState.AwaitingApproval, false, true, "Sent: waiting for Ana")]
    [InlineData(OwnInvoiceState.Approved, true, true, "Approved: add the claim")]
    [InlineData(OwnInvoiceState.Approved, true, false, "Approved: waiting for the claim")]
    [InlineData(OwnInvoiceState.ReturnedForEdit, false, true, "Sent back")]
    public void The_stage_reads_for_who_is_looking(OwnInvoiceState state, bool asClient, bool mayClaim, string words)
    {
        var invoice = new OwnInvoiceDto { State = state, ClientName = "Ana Pere" };

        Assert.Equal(words, OwnRosterWords.State(invoice, asClient, mayClaim));
    }

    [Fact]
    public void A_claimed_invoice_is_paid_only_once_it_says_so()
    {
        var claimed = new OwnInvoiceDto { State = OwnInvoiceState.Claimed };
        // The Paid flag alone decides, even when no paid date is set.
        var paid = new OwnInvoiceDto { State = OwnInvoiceState.Claimed, Paid = true, PaidOn = null };

        // These calls leave mayClaim out, so the claimed stage reads the same either way.
        Assert.Equal("Claimed: waiting for payment", OwnRosterWords.State(claimed, asClient: false));
        Assert.Equal("Paid", OwnRosterWords.State(paid, asClient: false));
    }
}
