/*
 * Host-places policy that opens every route, passing each answer to HostPlaces.Answer.
 */
using Raldalio.Core.Modules;

namespace EvtaRel.UI.Services;

public sealed class EveryPlace : IHostPlaces
{
    public bool Opens(string route) => true;

    public PlaceAnswer Where(string route, ModuleSet modules)
        => HostPlaces.Answer(Opens(route), route, modules);
}
