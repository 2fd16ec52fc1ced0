/*
 * Where a route leads: it opens here, elsewhere, or is off.
 */
namespace EvtaRel.UI.Services;

public enum PlaceAnswer
{
    Opens,
    Elsewhere,
    Off,
}
