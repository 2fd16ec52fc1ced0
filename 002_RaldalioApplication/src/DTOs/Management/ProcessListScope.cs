namespace Raldalio.Application.DTOs.Management;

/// <summary>How much the runner's log could say.</summary>
public enum ProcessListScope
{
    /// <summary>
    /// Unknown is the default, so an unset scope never claims a full or limited log.
    /// </summary>
    Unknown,
    Full,
    Limited,
}
