/*
 * A trail entry is either a person or a place.
 */
namespace EvtaRel.UI.Services;

public enum TrailKind
{
    Person,
    Place,
}
