/*
 * Six kinds of grid filter, from lists and pickers to dates.
 */
namespace EvtaRel.UI.Components;

public enum GridFilterKind
{
    List,
    Picker,
    Range,
    Band,
    Text,
    Date,
}
