/*
 * Two delivery places; Office is zero, so an unset value reads as Office.
 */
namespace Raldalio.Core.Enums;

public enum DeliveryLocation
{
    Office = 0,
    HomeAddress = 1
}
