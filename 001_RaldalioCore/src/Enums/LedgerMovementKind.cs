/*
 * Ledger movement kinds; value five is skipped, so Projected is six, not five.
 */
namespace Raldalio.Core.Enums;

public enum LedgerMovementKind
{
    Claim = 0,
    Adjustment = 1,
    Receipt = 2,
    Credit = 3,
    WriteOff = 4,
    Projected = 6,
    Refund = 7,
    Exchange = 8,
    Investment = 9,
    OneSided = 10,
}
