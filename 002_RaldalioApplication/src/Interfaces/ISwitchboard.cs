namespace Raldalio.Application.Interfaces;

/// <summary>
/// Reads whether a switch is on.
/// </summary>
public interface ISwitchboard
{
    /// <summary>Is this key on?</summary>
    Task<bool> IsOnAsync(Raldalio.Core.Switches.SwitchKey key,
        CancellationToken cancellationToken = default);
}
