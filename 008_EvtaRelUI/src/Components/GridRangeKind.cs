/*
 * Value type of a grid range: date, number or time.
 */
namespace EvtaRel.UI.Components;

public enum GridRangeKind
{
    Date,
    Number,
    Time,
}
