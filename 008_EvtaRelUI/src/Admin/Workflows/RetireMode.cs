/*
 * Chooses between retiring and restoring, and Retire is the zero value.
 */
namespace EvtaRel.UI.Admin.Workflows;

public enum RetireMode
{
    Retire,
    Restore,
}
