namespace Raldalio.Core.Funding;

using System;
using Raldalio.Core.Entities.Tenant.Services;

/// <summary>
/// What makes two claims one pair: the same service document, the same direct credit and
/// the same period.
/// </summary>
public readonly record struct ClaimPairKey(
    int ServiceDocumentId,
    int? PaymentInformationId,
    DateTime Start,
    DateTime End);

/// <summary>One claim, as the question sees it.</summary>
public sealed record ClaimPairMember(int ClaimId, ClaimPairKey? Key, bool IrdClaim);
