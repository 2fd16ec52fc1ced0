/*
 * Why a leader was told about a dose, with None as the zero default.
 */
namespace Raldalio.Core.Medications;

public enum LeaderTold : byte
{
    None = 0,
    Critical = 1,
    RefusedTwice = 2,
}
