using System;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>
/// One line of a client account's ledger.
/// </summary>
public readonly record struct LedgerMovement(
    string Id,
    LedgerMovementKind Kind,
    DateTime Date,
    DateTime EnteredDate,
    bool HasMoveDate,
    string Counterparty,
    bool CounterpartyIsCrossClient,
    string Detail,
    string Period,
    decimal Amount,
    decimal Gst,
    bool GstUnsplit,
    string Status,
    bool Settled,
    string? Reference,
    string? Note,
    int? ClaimId,
    string? PaidInto = null,
    string? PaidIntoSub = null,
    decimal IrdPart = 0m,
    bool Declined = false)
{
    /// <summary>A claim or a credit note.</summary>
    public bool IsClaim => Kind is LedgerMovementKind.Claim or LedgerMovementKind.Credit;

    /// <summary>
    /// What this movement does to amounts due. A declined line contributes nothing.
    /// </summary>
    public decimal ClaimValue => IsClaim && !Declined ? -Amount : 0m;

    /// <summary>Its GST, when it is a claim that was not declined and whose GST is split out.</summary>
    public decimal ClaimGst => IsClaim && !Declined && !GstUnsplit ? Gst : 0m;
}
