/*
 * How grid tiles are ranked: by order or by count.
 */
namespace EvtaRel.UI.Components;

public enum GridTileRank
{
    Order,
    Count,
}
