/*
 * Four kinds of server mark, numbered 0 to 3 in declared order.
 */
namespace Raldalio.Application.DTOs.Management;

public enum ServerMarkKind
{
    Stall,
    Spike,
    Start,
    Deploy,
}
