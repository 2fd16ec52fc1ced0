/*
 * Requests a module switch to On, with an optional reason and a ConfirmOlder flag.
 */
namespace Raldalio.Application.DTOs.PlatformAdmin;

public sealed class SwitchModuleRequest
{
    public bool On { get; set; }

    public string? Reason { get; set; }

    public bool ConfirmOlder { get; set; }
}
