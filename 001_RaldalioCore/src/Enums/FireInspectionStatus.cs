/*
 * Three inspection outcomes numbered one to three, from Pass to Fail.
 */
namespace Raldalio.Core.Enums;

public enum FireInspectionStatus
{
    Pass = 1,
    ActionRequired = 2,
    Fail = 3
}
