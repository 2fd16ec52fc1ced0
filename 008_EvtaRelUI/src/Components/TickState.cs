/*
 * Three-way tick state: none, some or all.
 */
namespace EvtaRel.UI.Components;

public enum TickState
{
    None,
    Some,
    All,
}
