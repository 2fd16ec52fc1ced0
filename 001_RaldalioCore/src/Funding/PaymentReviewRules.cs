/*
 * Declares two immutable records: a labelled review check, and the payment subject whose status,
 * payee kind and GST claim are reviewed.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>
/// Document defaults to null when omitted.
/// </summary>
public sealed record ReviewCheck(string Key, string Label, string Meta, string? Document = null);

public sealed record PaymentReviewSubject(PaymentReviewStatus Status, PayeeKind? Kind, bool GstClaimed,
    string? PayeeName = null, string? AccountName = null, string? ClientName = null);
