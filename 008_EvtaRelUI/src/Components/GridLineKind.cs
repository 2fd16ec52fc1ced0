/*
 * Kinds of line a grid draws, such as rows, folds and bands.
 */
namespace EvtaRel.UI.Components;

public enum GridLineKind
{
    Row,
    Fold,
    Member,
    More,
    Band,
}
