/*
 * Two regions stored as a byte; Auckland is zero, the default.
 */
namespace Raldalio.Core.Enums;

public enum Province : byte
{
    Auckland = 0,
    Waikato = 1
}
