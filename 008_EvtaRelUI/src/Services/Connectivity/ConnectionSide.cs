/*
 * Where a connection problem lies. None is the zero value.
 */
namespace EvtaRel.UI.Services.Connectivity;

public enum ConnectionSide
{
    None,
    NoNetwork,
    CannotBeReached,
    NotAnsweringInTime,
    NotAnswering,
    Maintenance,
}
