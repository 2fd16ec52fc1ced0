/*
 * Toolbar layouts. Minimal is another name for Compact, so there are only two values.
 */
namespace EvtaRel.UI.Components;

public enum GridToolbar
{
    Compact,
    Full,
    Minimal = Compact,
}
