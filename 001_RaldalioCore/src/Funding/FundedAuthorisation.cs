namespace Raldalio.Core.Funding;

/// <summary>
/// A client's funded service authorisation as the adjustment and correction rules read it: the
/// service document and service line that identify it, its dates, and what is still unclaimed.
/// </summary>
public sealed record FundedAuthorisation(
    int ServiceDocumentId,
    int ClientId,
    string ClientName,
    int ServiceLineId,
    string ServiceName,
    DateTime StartDate,
    DateTime EndDate,
    decimal Remaining);
