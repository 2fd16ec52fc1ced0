/*
 * Checks which decisions ClaimDecisionWorkflow.Offers allows for a claim's payment state and IRD
 * flag, and when InvoiceWindows.HasInvoice gives a claim an invoice window.
 */
using EvtaRel.UI.Funding;
using EvtaRel.UI.Funding.Workflows;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Funding;

namespace Raldalio.Tests.UI.Forms;

public class ClaimDecisionOffersTests
{
    /// <summary>
    /// A claim row carrying only a payment state and the IRD flag, which is all these offers read.
    /// </summary>
    private static FundingClaimRowDto Claim(PaymentQueueState state, bool ird = false) =>
        new() { IrdClaim = ird, Payment = new ClaimPaymentDto { State = state } };

    /// <summary>
    /// Deny is offered only while the payment is Pending or Confirmed.
    /// </summary>
    [Theory]
    [InlineData(PaymentQueueState.Pending, true)]
    [InlineData(PaymentQueueState.Confirmed, true)]
    [InlineData(PaymentQueueState.Paid, false)]
    [InlineData(PaymentQueueState.Future, false)]
    [InlineData(PaymentQueueState.Credit, false)]
    public void Deny_is_not_offered_once_the_money_has_moved(PaymentQueueState state, bool offered) =>
        Assert.Equal(offered, ClaimDecisionWorkflow.Offers(ClaimDecisionScope.Deny, Claim(state)));

    /// <summary>
    /// Advance needs a Pending payment on a claim that is not an IRD claim.
    /// </summary>
    [Theory]
    [InlineData(PaymentQueueState.Pending, false, true)]
    [InlineData(PaymentQueueState.Pending, true, false)]
    [InlineData(PaymentQueueState.Confirmed, false, false)]
    public void Pay_in_advance_is_offered_on_a_waiting_claim_that_is_not_an_IRD_part(PaymentQueueState state, bool ird, bool offered) =>
        Assert.Equal(offered, ClaimDecisionWorkflow.Offers(ClaimDecisionScope.Advance, Claim(state, ird)));

    /// <summary>
    /// An invoice window needs at least one document and a route other than ClaimOnly.
    /// </summary>
    [Theory]
    [InlineData(DirectCreditRoute.PayeeDirect, 1, true)]
    [InlineData(DirectCreditRoute.PayeeDirect, 0, false)]
    [InlineData(DirectCreditRoute.ClaimOnly, 2, false)]
    public void An_invoice_window_opens_only_for_a_claim_with_documents_that_is_not_paid_as_a_claim_only(DirectCreditRoute route, int documents, bool has) =>
        Assert.Equal(has, InvoiceWindows.HasInvoice(new FundingClaimRowDto { Payment = new ClaimPaymentDto { Route = route, DocumentCount = documents } }));
}
