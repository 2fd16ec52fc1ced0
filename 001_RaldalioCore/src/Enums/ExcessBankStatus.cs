/*
 * Four states of an excess bank; Available is zero, the default value.
 */
namespace Raldalio.Core.Enums;

public enum ExcessBankStatus
{
    Available = 0,
    PartlyDrawn = 1,
    Drawn = 2,
    WrittenOff = 3
}
