/*
 * Tabs of the journal queue: waiting, returned and approved.
 */
namespace EvtaRel.UI.Manager;

public enum JournalQueueTab
{
    Waiting,
    Returned,
    Approved,
}
