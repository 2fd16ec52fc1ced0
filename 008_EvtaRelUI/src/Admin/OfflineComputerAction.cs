/*
 * Six actions for an offline computer, from approving it to restoring it.
 */
namespace EvtaRel.UI.Admin;

public enum OfflineComputerAction
{
    Approve,
    Refuse,
    Suspend,
    TurnOff,
    LostOrStolen,
    Restore,
}
