using System;

namespace Raldalio.Core.Funding;

// For the phoning: when the account was last touched, and whether a payment has ever gone through.
public sealed record PayeeHistory(
    DateTime? AccountChangedOn,
    string? ChangedBy,
    bool NeverPaid,
    DateTime? PhonedOn = null,
    string? PhonedBy = null);
