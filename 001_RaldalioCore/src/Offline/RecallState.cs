/*
 * Whether recall is off or on, with Unknown as the zero default.
 */
namespace Raldalio.Core.Offline;

public enum RecallState
{
    Unknown = 0,
    Off = 1,
    On = 2,
}
