namespace Raldalio.Core.Medications;

/// <summary>
/// This is byte-backed and starts at 1, so an unset field reads as no status rather than
/// Administered.
/// </summary>
public enum DoseStatus : byte
{
    Administered = 1,
    Refused = 2,
    Withheld = 3,
    NotAvailable = 4,
    Missed = 5,
    EnteredInError = 6,
    Given = Administered,
    // Where a dose stands in the round.
    Due = 7,
    Late = 8,
    Locked = 9,
    DoubleDose = 10,
    Overdue = 11,
    Taken = Administered,
}
