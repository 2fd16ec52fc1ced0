/*
 * Whether a medication is long-term or short-term; zero is not a member.
 */
namespace Raldalio.Core.Medications;

public enum MedicationTerm : byte
{
    LongTerm = 1,
    ShortTerm = 2,
}
