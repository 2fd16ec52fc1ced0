namespace Raldalio.Core.Funding;

/// <summary>
/// Tone only grades how a flag shows; every flag is a second look, never a hold on payment.
/// </summary>
public enum DirectCreditFlagTone
{
    Amber,
    Rose,
    Info
}

// Something worth a second look, rather than a hold. It says why, and where to go to look at it.
public sealed record DirectCreditFlag(
    string What,
    string Why,
    decimal Amount,
    DirectCreditFlagTone Tone,
    string? Go,
    string? GoTitle,
    int? PaymentInformationId,
    int? ServiceClientId);
