namespace Raldalio.Core.Funding;

// Something worth a second look, rather than a hold. It says why, and where to go to look at it.
public sealed record DirectCreditFlag(
    string What,
    string Why,
    decimal Amount,
    DirectCreditFlagTone Tone,
    string? Go,
    string? GoTitle,
    int? PaymentInformationId,
    int? ServiceClientId = null);
