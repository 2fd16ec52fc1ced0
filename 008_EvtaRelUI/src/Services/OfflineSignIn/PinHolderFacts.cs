/*
 * Holds what is known about a PIN's holder; None stands for a holder with nothing known.
 */
using System;
using System.Collections.Generic;

namespace EvtaRel.UI.Services.OfflineSignIn;

public sealed record PinHolderFacts(
    DateOnly?             BirthDate,
    IReadOnlyList<string> PhoneNumbers,
    string?               StaffNumber)
{
    public static PinHolderFacts None { get; } = new PinHolderFacts(null, Array.Empty<string>(), null);
}
