/*
 * Tells whether a route opens here, and where it leads for a module set.
 */
using Raldalio.Core.Modules;

namespace EvtaRel.UI.Services;

public interface IHostPlaces
{
    bool Opens(string route);
    PlaceAnswer Where(string route, ModuleSet modules);
}
