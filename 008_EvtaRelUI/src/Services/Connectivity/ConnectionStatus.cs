/*
 * Four connection statuses, from online to signed out.
 */
namespace EvtaRel.UI.Services.Connectivity;

public enum ConnectionStatus
{
    Online,
    Slow,
    NotConnected,
    SignedOutByRaldalio,
}
