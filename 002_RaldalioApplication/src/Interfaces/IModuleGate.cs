using Raldalio.Core.Modules;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// What the module bit decides, for the request in hand (modules model, 2026-07-01).
///
/// A controller and a service have never asked the database whether their function is
/// switched on — the pipeline sets one bit at the boundary and this answers from it for
/// the rest of the request. A call made outside a request (a background run, a console
/// tool) finds no holding and answers the default: the switch things were built with.
/// Tenant and user both are inputs, and the one true call has both already.
/// </summary>
public interface IModuleGate
{
    /// <summary>
    /// True when the module named by the key is switched on in the holding for this request;
    /// outside a request it answers from the built-in default.
    /// </summary>
    bool IsOn(string key);

    /// <summary>The whole holding — what the /api/me/modules answer is read from.</summary>
    ModuleSet Set { get; }

    /// <summary>The database stamp the holding was read against, for the probe.</summary>
    string Stamp { get; }
}
