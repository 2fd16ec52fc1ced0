/*
 * Claim and payment review actions, where a claim's Approve is Clear, zero.
 */
namespace Raldalio.Application.DTOs.Services;

public enum ClaimReviewAction
{
    Clear,
    Return,
    Approve = Clear,
}

public enum PaymentReviewAction
{
    Approve,
    Return,
    SendToFinance
}
