/*
 * A prescription's status; Replaced is another name for Superseded, so both read 2.
 */
namespace Raldalio.Core.Medications;

public enum PrescriptionStatus : byte
{
    Active = 1,
    Superseded = 2,
    Ended = 3,
    Replaced = Superseded
}
