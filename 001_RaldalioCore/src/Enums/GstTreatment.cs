/*
 * GST handling; NotDecided is zero, so an unset value means not decided.
 */
namespace Raldalio.Core.Enums;

public enum GstTreatment
{
    NotDecided = 0,
    Charged = 1,
    NotCharged = 2
}
