/*
 * Seven kinds of item the search palette can list.
 */
namespace EvtaRel.UI.Search;

public enum PaletteItemKind
{
    Person,
    Team,
    Position,
    Property,
    Content,
    Record,
    Action,
}
