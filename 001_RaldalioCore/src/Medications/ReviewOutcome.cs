/*
 * A review's outcome; RePrescribed is another name for Changed, so both read 2.
 */
namespace Raldalio.Core.Medications;

public enum ReviewOutcome : byte
{
    Continue = 1,
    Changed = 2,
    Stop = 3,
    RePrescribed = Changed
}
