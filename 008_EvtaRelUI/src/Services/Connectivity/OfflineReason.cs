/*
 * Offline reasons: not answering, no network or maintenance.
 */
namespace EvtaRel.UI.Services.Connectivity;

public enum OfflineReason
{
    NotAnswering,
    NoNetwork,
    Maintenance,
}
